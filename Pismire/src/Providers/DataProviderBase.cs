/*
 * Base for data providers that read their connection string from the connectionString
 * configuration value. It hands out a connection manager built from that string and the subclass's
 * connection factory.
 */
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data;
using Pismire.Utils;

namespace Pismire.Providers
{
    /// <summary>
    /// 数据层提供者基类: 连接字符串取自配置的 connectionString
    /// </summary>
    public abstract class DataProviderBase : ProviderBase
    {
        private string m_ConnectionString;

        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString
        {
            get { return m_ConnectionString; }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // Base initialization comes first. ProviderBase rejects a null or empty name and a
            // second Initialize call.
            base.Initialize(name, config);
            if (config != null)
            {
                // A missing key or a null config leaves the connection string null.
                m_ConnectionString = config["connectionString"];
            }
        }

        /// <summary>
        /// 创建真实的数据库连接
        /// </summary>
        protected abstract IDbConnection CreateRealConnection();

        /// <summary>
        /// 取得本次请求共用的连接管理器
        /// </summary>
        protected DbConnectionManager GetConnection()
        {
            // CreateRealConnection is passed as a method group for the manager to call, not
            // invoked here.
            return DbConnectionManager.Instance(ConnectionString, CreateRealConnection);
        }
    }
}
