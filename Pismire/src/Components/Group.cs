/*
 * Defines the member-group entity: display, upload and timeout settings, each held in a private
 * field behind a plain property, with static validators for all but the two bool settings. The
 * string validators pass the value through Caltenix Strings.Filter, write the filtered result back
 * through their ref parameter, and throw StringInputError when Filter reports a failure. The
 * integer validators throw Int32InputError on negative values. CheckMe, the dbComponentBase
 * override, runs the validators over the fields themselves, so calling it both checks the group
 * and replaces its string fields with their filtered forms. IDKeyFormat is a composite format
 * string for the group's cache key.
 */
namespace Pismire.Components
{
    using System;
    using Pismire.Querys;
    using Caltenix;
    using static Caltenix.Strings;
    using Pismire.Utils;

    /// <summary>
    /// Group 会员组
    /// </summary>
    public class Group : dbComponentBase
    {
        #region KeyFormat

        /// <summary>
        /// 会员组编号缓存 Key 格式
        /// </summary>
        public static readonly string IDKeyFormat = PismireContext.Current.Application.CacheName + "_Components.Group_ID{0}";

        #endregion KeyFormat

        #region DbFieldName

        /// <summary>
        /// DbFieldName
        /// </summary>
        public class DbFieldName : DbFieldNameBase
        {
            /// <summary>
            /// 会员组名称
            /// </summary>
            public string Name = "Name";

            /// <summary>
            /// 会员组描述
            /// </summary>
            public string Description = "Description";

            /// <summary>
            /// 是否在线列表显示
            /// </summary>
            public string OnlineShow = "OnlineShow";

            /// <summary>
            /// 会员在线显示图标
            /// </summary>
            public string OnlineIcon = "OnlineIcon";

            /// <summary>
            /// 用户上传文件类型
            /// </summary>
            public string UploadFileType = "UploadFileType";

            /// <summary>
            /// 上传文件最大大小
            /// </summary>
            public string UploadMaxSize = "UploadMaxSize";

            /// <summary>
            /// 每天最大上传总文件大小
            /// </summary>
            public string UploadMaxNumOfDay = "UploadMaxNumOfDay";

            /// <summary>
            /// 在编辑状态下的 TimeOut
            /// </summary>
            public string EditTimeOut = "EditTimeOut";

            /// <summary>
            /// 单页列表 TimeOut
            /// </summary>
            public string EditShowTimeOut = "EditShowTimeOut";

            /// <summary>
            /// 会员组排序值，越小越靠前
            /// </summary>
            public string GroupOrder = "GroupOrder";

            /// <summary>
            /// IsSystem
            /// </summary>
            public string IsSystem = "IsSystem";
        }

        #endregion

        #region Name

        /// <summary>
        /// Backing field for Name; CheckMe passes it by ref to Name_Validate, which overwrites it
        /// with the filtered string.
        /// </summary>
        private string m_Name;

        /// <summary>
        /// 会员组名称
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        /// <summary>
        /// Name_Validate
        /// </summary>
        /// <param name="name"></param>
        public static void Name_Validate(ref string name)
        {
            // Both locals are out arguments of Filter below, so these starting values are always
            // replaced before the check reads them.
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // Filter returns the processed text, which replaces the caller's variable. Name must
            // be 2 to 60 characters and is filtered with the listed FilterType flags combined into
            // one mask. The failure cause and the failing filter kind come back through the two
            // out arguments.
            name = Strings.Filter(name
                , string.Empty
                , 2
                , 60
                , FilterType.Null
                | FilterType.UnSafeString
                | FilterType.UnSafeScript
                | FilterType.Script
                | FilterType.UnSafeHtml
                , false
                , false
                , false
                , true
                , out failReason
                , out failFilterType
                );

            //验证
            if (failReason != FailReasons.None)
            {
                // The 2 and 60 passed here repeat Filter's bounds so that the message
                // StringInputError builds from the reason quotes the real limits, so change both
                // together. The label is the GroupName resource text with (Name) appended.
                throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("GroupName") + "(Name)"
                    , 2
                    , 60
                    , failReason
                    , failFilterType);
            }
        }

        #endregion

        #region Description

        /// <summary>
        /// Backing field for Description, rewritten in place by Description_Validate during
        /// CheckMe.
        /// </summary>
        private string m_Description;

        /// <summary>
        /// 会员组描述
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }

            set
            {
                m_Description = value;
            }
        }

        /// <summary>
        /// Description_Validate
        /// </summary>
        /// <param name="description"></param>
        public static void Description_Validate(ref string description)
        {
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // Description takes 1 to 255 characters and only the UnSafeString flag, which makes it
            // the most permissive of the string settings here.
            description = Strings.Filter(description
                , string.Empty
                , 1
                , 255
                , FilterType.UnSafeString
                , true
                , true
                , false
                , true
                , out failReason
                , out failFilterType
                );

            //验证
            if (failReason != FailReasons.None)
            {
                // Bounds 1 and 255 mirror the Filter call above.
                throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("GroupDescription") + "(Description)"
                    , 1
                    , 255
                    , failReason
                    , failFilterType);
            }
        }

        #endregion Description

        #region OnlineShow

        /// <summary>
        /// No validator exists for this flag and CheckMe leaves it alone; every bool value passes.
        /// </summary>
        private bool m_OnlineShow;

        /// <summary>
        /// 是否在线列表显示
        /// </summary>
        public bool OnlineShow
        {
            get
            {
                return m_OnlineShow;
            }

            set
            {
                m_OnlineShow = value;
            }
        }

        #endregion OnlineShow

        #region OnlineIcon

        /// <summary>
        /// Backing field for OnlineIcon, filtered in place by OnlineIcon_Validate.
        /// </summary>
        private string m_OnlineIcon;

        /// <summary>
        /// 会员在线显示图标
        /// </summary>
        public string OnlineIcon
        {
            get
            {
                return m_OnlineIcon;
            }

            set
            {
                m_OnlineIcon = value;
            }
        }

        /// <summary>
        /// OnlineIcon_Validate
        /// </summary>
        /// <param name="onlineIcon"></param>
        public static void OnlineIcon_Validate(ref string onlineIcon)
        {
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // OnlineIcon allows 1 to 255 characters and adds Html and SystemChar to the mask.
            // Validate.ImgSrc uses the same mask with bounds of 2 to 255.
            onlineIcon = Strings.Filter(
                onlineIcon
                , string.Empty
                , 1
                , 255
                , FilterType.Html
                | FilterType.Script
                | FilterType.UnSafeHtml
                | FilterType.UnSafeScript
                | FilterType.UnSafeString
                | FilterType.SystemChar
                , true
                , true
                , false
                , true
                , out failReason
                , out failFilterType
                );

            //验证
            if (failReason != FailReasons.None)
            {
                // The bounds repeat the Filter call so that the message quotes them.
                throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("GroupOnlineIcon") + "(OnlineIcon)"
                    , 1
                    , 255
                    , failReason
                    , failFilterType);
            }
        }

        #endregion OnlineIcon

        #region UploadFileType

        private string m_UploadFileType;

        /// <summary>
        /// 用户上传文件类型
        /// </summary>
        public string UploadFileType
        {
            get
            {
                return m_UploadFileType;
            }

            set
            {
                m_UploadFileType = value;
            }
        }

        /// <summary>
        /// UploadFileType_Validate
        /// </summary>
        /// <param name="uploadFileType"></param>
        public static void UploadFileType_Validate(ref string uploadFileType)
        {
            FailReasons failReason = FailReasons.Null;
            FilterType failFilterType = FilterType.Null;

            // UploadFileType takes 2 to 255 characters, with Html but not SystemChar in its mask.
            uploadFileType = Strings.Filter(uploadFileType
                , string.Empty
                , 2
                , 255
                , FilterType.UnSafeString
                | FilterType.UnSafeScript
                | FilterType.Script
                | FilterType.UnSafeHtml
                | FilterType.Html
                , true
                , true
                , false
                , true
                , out failReason
                , out failFilterType
                );

            //验证
            if (failReason != FailReasons.None)
            {
                throw new Pismire.Exceptions.StringInputError(ResourceManager.GetString("GroupUploadFileType") + "(UploadFileType)"
                    , 2
                    , 255
                    , failReason
                    , failFilterType);
            }
        }

        #endregion UploadFileType

        #region UploadMaxSize

        /// <summary>
        /// Backing field for UploadMaxSize; only its sign is checked.
        /// </summary>
        private int m_UploadMaxSize;

        /// <summary>
        /// 上传文件最大大小
        /// </summary>
        public int UploadMaxSize
        {
            get
            {
                return m_UploadMaxSize;
            }

            set
            {
                m_UploadMaxSize = value;
            }
        }

        /// <summary>
        /// UploadMaxSize_Validate
        /// </summary>
        /// <param name="uploadMaxSize"></param>
        public static void UploadMaxSize_Validate(int uploadMaxSize)
        {
            // Only negative values fail; zero and every positive value up to Int32.MaxValue pass.
            if (uploadMaxSize < 0)
            {
                // Only the lower bound 0 is passed, so Int32InputError defaults the upper bound to
                // Int32.MaxValue and picks its first message form. For example, -5 produces that
                // form with value -5 and minimum 0.
                throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("GroupUploadMaxSize") + "(UploadMaxSize)"
                    , uploadMaxSize
                    , 0);
            }
        }

        #endregion UploadMaxSize

        #region UploadMaxNumOfDay

        private int m_UploadMaxNumOfDay;

        /// <summary>
        /// 每天最大上传总文件大小
        /// </summary>
        public int UploadMaxNumOfDay
        {
            get
            {
                return m_UploadMaxNumOfDay;
            }

            set
            {
                m_UploadMaxNumOfDay = value;
            }
        }

        /// <summary>
        /// UploadMaxNumOfDay_Validate
        /// </summary>
        /// <param name="uploadMaxNumOfDay"></param>
        public static void UploadMaxNumOfDay_Validate(int uploadMaxNumOfDay)
        {
            // Same rule as UploadMaxSize: values below zero are rejected and zero is accepted.
            if (uploadMaxNumOfDay < 0)
            {
                throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("GroupUploadMaxNumOfDay") + "(UploadMaxNumOfDay)"
                    , uploadMaxNumOfDay
                    , 0);
            }
        }

        #endregion UploadMaxNumOfDay

        #region EditTimeOut

        private int m_EditTimeOut;

        /// <summary>
        /// 在编辑状态下的 TimeOut
        /// </summary>
        public int EditTimeOut
        {
            get
            {
                return m_EditTimeOut;
            }

            set
            {
                m_EditTimeOut = value;
            }
        }

        /// <summary>
        /// EditTimeOut_Validate
        /// </summary>
        /// <param name="editTimeOut"></param>
        public static void EditTimeOut_Validate(int editTimeOut)
        {
            // Zero passes; only negative timeouts are rejected.
            if (editTimeOut < 0)
            {
                throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("GroupEditTimeOut") + "(EditTimeOut)"
                    , editTimeOut
                    , 0);
            }
        }

        #endregion EditTimeOut

        #region EditShowTimeOut

        /// <summary>
        /// Stored as short, so the type alone limits values to -32768 through 32767 before any
        /// validation runs.
        /// </summary>
        private short m_EditShowTimeOut;

        /// <summary>
        /// 单页列表 TimeOut
        /// </summary>
        public short EditShowTimeOut
        {
            get
            {
                return m_EditShowTimeOut;
            }

            set
            {
                m_EditShowTimeOut = value;
            }
        }

        /// <summary>
        /// EditShowTimeOut_Validate
        /// </summary>
        /// <param name="editShowTimeOut"></param>
        public static void EditShowTimeOut_Validate(int editShowTimeOut)
        {
            // The short field widens implicitly to this int parameter when CheckMe calls it.
            if (editShowTimeOut < 0)
            {
                throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("GroupEditShowTimeOut") + "(EditShowTimeOut)"
                    , editShowTimeOut
                    , 0);
            }
        }

        #endregion EditShowTimeOut

        #region GroupOrder

        private int m_GroupOrder;

        /// <summary>
        /// 会员组排序值，越小越靠前
        /// </summary>
        public int GroupOrder
        {
            get
            {
                return m_GroupOrder;
            }

            set
            {
                m_GroupOrder = value;
            }
        }

        /// <summary>
        /// GroupOrder_Validate
        /// </summary>
        /// <param name="Order"></param>
        public static void GroupOrder_Validate(int Order)
        {
            if (Order < 0)
            {
                throw new Pismire.Exceptions.Int32InputError(ResourceManager.GetString("GroupOrder") + "(Order)"
                    , Order
                    , 0);
            }
        }

        #endregion GroupOrder

        #region IsSystem

        /// <summary>
        /// CheckMe does not check this field; every bool value passes.
        /// </summary>
        private Boolean m_IsSystem;

        /// <summary>
        /// IsSystem
        /// </summary>
        public bool IsSystem
        {
            get
            {
                return m_IsSystem;
            }

            set
            {
                m_IsSystem = value;
            }
        }

        #endregion IsSystem

        #region CheckMe

        /// <summary>
        /// 验证是否符合规范
        /// </summary>
        public override void CheckMe()
        {
            // The validators run in this order and the first failure throws. Later fields then go
            // unchecked, while string fields before the failure have already been replaced with
            // their filtered values.
            Name_Validate(ref m_Name);
            Description_Validate(ref m_Description);
            OnlineIcon_Validate(ref m_OnlineIcon);
            UploadFileType_Validate(ref m_UploadFileType);
            // The integer checks come after the string ones and only read their fields, never
            // modifying them.
            UploadMaxSize_Validate(m_UploadMaxSize);
            UploadMaxNumOfDay_Validate(m_UploadMaxNumOfDay);
            EditTimeOut_Validate(m_EditTimeOut);
            EditShowTimeOut_Validate(m_EditShowTimeOut);
            GroupOrder_Validate(m_GroupOrder);
        }

        #endregion
    }
}
