/*
 * Defines the application's exception base, PismireException, which stores its own message, the
 * URL of the request it arose in and an inner exception. It also defines three input-error
 * subclasses that build a localized message from resource strings. Constructors without an
 * explicit URL read PismireContext.Current.RawUrl at construction time. The subclasses compute
 * their text first and hand it to the protected single-argument Init, which also captures the
 * current URL. Validators such as Group.Name_Validate and Role.Name_Validate throw
 * StringInputError and Int32InputError with the same bounds they check.
 */
using System;
using static Caltenix.Strings;
using Pismire.Utils;

namespace Pismire.Exceptions
{
    #region PismireException

    /// <summary>
    /// PismireException
    /// </summary>
    [Serializable]
    public class PismireException : Exception
    {
        #region Properties

        /// <summary>
        /// Message is overridden, so even through an Exception reference it returns this field. The
        /// parameterless constructor leaves it null.
        /// </summary>
        private string m_Message;

        /// <summary>
        /// Message
        /// </summary>
        public override string Message
        {
            get { return m_Message; }
        }

        private string m_SourceUrl;

        /// <summary>
        /// SourceUrl
        /// </summary>
        public string SourceUrl
        {
            get { return m_SourceUrl; }
        }

        /// <summary>
        /// InnerException is hidden with new rather than overridden, and the base constructor never
        /// receives the value. Code holding the object as a plain Exception therefore reads the
        /// base property, not this field.
        /// </summary>
        private Exception m_InnerException;

        /// <summary>
        /// InnerException
        /// </summary>
        public new Exception InnerException
        {
            get
            {
                return m_InnerException;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructors
        /// </summary>
        public PismireException() 
        {
        }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="message">message</param>
        public PismireException(string message)
        {
            // Captures the current request's raw URL as SourceUrl.
            Init(message
                , Components.PismireContext.Current.RawUrl
                , null);
        }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="innerException">innerException</param>
        public PismireException(string message, Exception innerException)
        {
            Init(message
                , Components.PismireContext.Current.RawUrl
                , innerException);
        }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="sourceUrl">sourceUrl</param>
         public PismireException(string message, string sourceUrl)
         {
            Init(message
                 , sourceUrl
                , null);
        }

        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="innerException">innerException</param>
        /// <param name="sourceUrl">sourceUrl</param>
        public PismireException(string message, string sourceUrl, Exception innerException)
        {
            Init(message
                , sourceUrl
                , innerException);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="message"></param>
        protected void Init(string message)
        {
            // Used by subclass constructors: it sets the message, takes the current request's raw
            // URL and clears the inner exception.
            m_Message = message;
            m_SourceUrl = Components.PismireContext.Current.RawUrl;
            m_InnerException = null;
        }
        /// <summary>
        /// Init
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        /// <param name="sourceUrl"></param>
        protected void Init(string message, string sourceUrl, Exception innerException)
        {
            m_Message = message;
            m_SourceUrl = sourceUrl;
            m_InnerException = innerException;
        }

        #endregion Methods
    }

    #endregion PismireException

    #region Int32InputError

    /// <summary>
    /// Int32InputError
    /// </summary>
    public class Int32InputError : PismireException
    {
        #region Constructors

        /// <summary>
        /// Int32InputError
        /// </summary>
        /// <param name="inputDataName"></param>
        /// <param name="value"></param>
        /// <param name="mixValue"></param>
        public Int32InputError(string inputDataName, int value, int mixValue)
            : this(inputDataName, value, mixValue, Int32.MaxValue) { }

        /// <summary>
        /// Int32InputError
        /// </summary>
        /// <param name="inputDataName"></param>
        /// <param name="value"></param>
        /// <param name="mixValue"></param>
        /// <param name="maxValue"></param>
        public Int32InputError(string inputDataName, int value, int mixValue, int maxValue)
        {
            string errorString;

            // The message form depends on which bounds differ from the Int32 extremes. A raised
            // minimum with the default maximum gives form 1 (name, value, min). The default
            // minimum with a lowered maximum gives form 2 (name, value, max), and anything else
            // gives form 3 with both bounds. For example, (name, -5, 0) chains here with
            // Int32.MaxValue and takes form 1, while int.MinValue and int.MaxValue together fall
            // through to form 3.
            if (mixValue > int.MinValue && maxValue == int.MaxValue)
            {
                errorString = string.Format(ResourceManager.GetString("Int32InputError1"), inputDataName, value, mixValue);
            }
            else if (mixValue == int.MinValue && maxValue < int.MaxValue)
            {
                errorString = string.Format(ResourceManager.GetString("Int32InputError2"), inputDataName, value, maxValue);
            }
            else
            {
                errorString = string.Format(ResourceManager.GetString("Int32InputError3"), inputDataName, value, mixValue, maxValue);
            }

            Init(errorString);
        }

        #endregion Constructors
    }

    #endregion Int32InputError

    #region DateTimeInputError

    /// <summary>
    /// DateTimeInputError
    /// </summary>
    public class DateTimeInputError : PismireException
    {
        #region Constructors

        /// <summary>
        /// DateTimeInputError
        /// </summary>
        /// <param name="inputDataName"></param>
        /// <param name="value"></param>
        /// <param name="mixValue"></param>
        public DateTimeInputError(string inputDataName, DateTime value, DateTime mixValue)
            : this(inputDataName, value, mixValue, Caltenix.Convert.MaxDateTime) { }

        /// <summary>
        /// DateTimeInputError
        /// </summary>
        /// <param name="inputDataName"></param>
        /// <param name="value"></param>
        /// <param name="mixValue"></param>
        /// <param name="maxValue"></param>
        public DateTimeInputError(string inputDataName, DateTime value, DateTime mixValue, DateTime maxValue)
        {
            string errorString;

            // Uses the same three-way choice as Int32InputError, with Caltenix.Convert.MixDateTime
            // and MaxDateTime as the unbounded ends. The three-argument constructor supplies
            // MaxDateTime.
            if (mixValue > Caltenix.Convert.MixDateTime && maxValue == Caltenix.Convert.MaxDateTime)
            {
                errorString = string.Format(ResourceManager.GetString("DateTimeInputError1"), inputDataName, value, mixValue);
            }
            else if (mixValue == Caltenix.Convert.MixDateTime && maxValue < Caltenix.Convert.MaxDateTime)
            {
                errorString = string.Format(ResourceManager.GetString("DateTimeInputError2"), inputDataName, value, maxValue);
            }
            else
            {
                errorString = string.Format(ResourceManager.GetString("DateTimeInputError3"), inputDataName, value, mixValue, maxValue);
            }

            Init(errorString);
        }

        #endregion Constructors
    }

    #endregion DateTimeInputError

    #region StringInputError

    /// <summary>
    /// StringInputError
    /// </summary>
    public class StringInputError : PismireException
    {
        #region Constructors

        /// <summary>
        /// StringInputError
        /// </summary>
        /// <param name="inputDataName"></param>
        /// <param name="mixLength"></param>
        /// <param name="reasons"></param>
        /// <param name="failFilterType"></param>
        public StringInputError(string inputDataName, int mixLength, FailReasons reasons, FilterType failFilterType)
            : this(inputDataName, mixLength, Int32.MaxValue, reasons, failFilterType) { }

        /// <summary>
        /// StringInputError
        /// </summary>
        /// <param name="inputDataName"></param>
        /// <param name="mixLength"></param>
        /// <param name="maxLength"></param>
        /// <param name="reasons"></param>
        /// <param name="failFilterType"></param>
        public StringInputError(string inputDataName, int mixLength, int maxLength, FailReasons reasons, FilterType failFilterType)
        {
            // Stays empty when none of the tested reasons is set, and that empty text becomes the
            // message.
            string errorString = string.Empty;

            // Reasons are tested in priority order: Null or Empty, then TooShort, then TooLong,
            // then UnSafe. Only the first matching reason is reported, even when several bits are
            // set.
            if ((reasons & (FailReasons.Null | FailReasons.Empty)) > 0)
            {
                errorString = string.Format(ResourceManager.GetString("StringInputError1"), inputDataName);
            }
            else if ((reasons & FailReasons.TooShort) > 0)
            {
                errorString = string.Format(ResourceManager.GetString("StringInputError2"), inputDataName, mixLength);
            }
            else if ((reasons & FailReasons.TooLong) > 0)
            {
                errorString = string.Format(ResourceManager.GetString("StringInputError3"), inputDataName, maxLength);
            }
            else if ((reasons & FailReasons.UnSafe) > 0)
            {
                string s = string.Empty;

                // An AllEnglishAndNumber failure replaces the whole list with one resource text.
                // Otherwise, each failed filter kind's text is appended, followed by the localized
                // And word padded with spaces.
                if ((failFilterType & FilterType.AllEnglishAndNumber) > 0)
                {
                    s = ResourceManager.GetString("FilterNoEnglishAndNumber");
                }
                else
                {
                    string andStr = " " + ResourceManager.GetString("And") + " ";

                    if ((failFilterType & FilterType.SystemChar) > 0)
                    {
                        s += ResourceManager.GetString("FilterSystemChar") + andStr;
                    }

                    // Only one text is added from each pair: Html takes precedence over
                    // UnSafeHtml, and Script below takes precedence over UnSafeScript.
                    if ((failFilterType & FilterType.Html) > 0)
                    {
                        s += ResourceManager.GetString("FilterHtml") + andStr;
                    }
                    else if ((failFilterType & FilterType.UnSafeHtml) > 0)
                    {
                        s += ResourceManager.GetString("FilterUnSafeHtml") + andStr;
                    }

                    if ((failFilterType & FilterType.Script) > 0)
                    {
                        s += ResourceManager.GetString("FilterScript") + andStr;
                    }
                    else if ((failFilterType & FilterType.UnSafeScript) > 0)
                    {
                        s += ResourceManager.GetString("FilterUnSafeScript") + andStr;
                    }

                    if ((failFilterType & FilterType.UnSafeString) > 0)
                    {
                        s += ResourceManager.GetString("FilterUnSafeString") + andStr;
                    }

                    // TrimEnd with a char array strips any trailing run of characters that occur
                    // in andStr, not the exact suffix; here that removes the final separator. For
                    // example, Html|Script yields the FilterHtml text, one separator, then the
                    // FilterScript text.
                    s = s.TrimEnd(andStr.ToCharArray());
                }

                // Message form 4 receives the field label and the joined filter list.
                errorString = string.Format(ResourceManager.GetString("StringInputError4"), inputDataName, s);
            }

            Init(errorString);
        }

        #endregion Constructors
    }

    #endregion StringInputError
}
