/*
 * Provides a shared validator for image source strings that filters the value in place and throws
 * StringInputError with caller-supplied labels on failure.
 */
namespace Pismire.Helper
{
    using Pismire;
    using Caltenix;
    using static Caltenix.Strings;
    using Pismire.Components;

    /// <summary>
    /// 验证类
    /// </summary>
    public class Validate
    {
        #region ImgSrc

        public static void ImgSrc(ref string src, string Name, string DisplayName, bool AllowNullOrEmpty)
        {
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // Uses bounds of 2 to 255 and the same filter mask as Group.OnlineIcon_Validate. The
            // caller's AllowNullOrEmpty is forwarded as two of Filter's flags.
            src = Strings.Filter(src
                 , string.Empty
                 , 2
                 , 255
                 , FilterType.Html
                 | FilterType.Script
                 | FilterType.UnSafeHtml
                 | FilterType.UnSafeScript
                 | FilterType.UnSafeString
                 | FilterType.SystemChar
                 , AllowNullOrEmpty
                 , AllowNullOrEmpty
                 , true
                 , out failReason
                 , out failFilterType
                 );

            if (failReason != FailReasons.None)
            {
                // The label is the display name followed by the property name in parentheses, and
                // the bounds repeat the Filter call.
                throw new Pismire.Exceptions.StringInputError(DisplayName + "(" + Name + ")"
                       , 2
                    , 255
                    , failReason
                    , failFilterType);
            }

        }

        #endregion ImgSrc

    }
}
