/*
 * Describes one permission check by application name, permission name and operation code. Key
 * joins the three values into a single string that names the query.
 */
namespace Pismire.Querys
{
    public class PermissionCheckQuery
    {
        private string m_ApplicationName;
        private string m_PermissionName;
        private int m_CheckOperate;
        public string Key
        {
            get
            {
                // The key is rebuilt on every read, so it always reflects the current property
                // values. For example, ("app", "view", 2) gives
                // "PermissionCheckQuery_ANappPNviewCO2", and a null name formats as an empty
                // string.
                return string.Format("PermissionCheckQuery_AN{0}PN{1}CO{2}", ApplicationName, PermissionName, CheckOperate);
            }
        }
        public string ApplicationName
        {
            get
            {
                return this.m_ApplicationName;
            }
            set
            {
                this.m_ApplicationName = value;
            }
        }
        public string PermissionName
        {
            get
            {
                return this.m_PermissionName;
            }
            set
            {
                this.m_PermissionName = value;
            }
        }
        public int CheckOperate
        {
            get
            {
                return this.m_CheckOperate;
            }
            set
            {
                this.m_CheckOperate = value;
            }
        }
        /// <summary>
        /// The constructor writes the fields directly. Each value can still be changed later
        /// through its property.
        /// </summary>
        public PermissionCheckQuery(string applicationName, string permissionName, int checkOperate)
        {
            this.m_ApplicationName = applicationName;
            this.m_PermissionName = permissionName;
            this.m_CheckOperate = checkOperate;
        }
    }
}
