/*
 * Wraps one IDbConnection per connection string for the current PismireContext and shares it
 * between callers by counting uses. Instance returns the manager stored in the context under a key
 * built from the connection string, and creates the connection through the supplied handler only
 * when none is stored. Each Open or Prepare raises the count and must be paired with a Close. Only
 * Open actually opens a closed connection, while Close lowers the count and closes the connection
 * when the count reaches zero. The other IDbConnection members pass straight through to the inner
 * connection.
 */
using System;
using System.Data;
using Pismire.Components;

namespace Pismire.Utils
{
    public class DbConnectionManager : IDbConnection
    {
        public delegate IDbConnection CreateConnectionHandler();

        /// <summary>
        /// For example, the connection string cs1 gives the context key DbConnection_CScs1.
        /// </summary>
        private const string Key = "DbConnection_CS{0}";
        
        /// <summary>
        /// Number of Open or Prepare calls not yet matched by a Close. It changes only under
        /// lock(this) and is never left below zero.
        /// </summary>
        private int ConnectionNum;

        private IDbConnection innerConnection;

        /// <summary>
        /// Diagnostic counters that only grow: calls to Open(bool), real opens and real closes.
        /// </summary>
        private int m_PrepareNum;

        private int m_OpenNum;

        private int m_CloseNum;

        public int PrepareNum
        {
            get { return m_PrepareNum; }
        }

        public int OpenNum
        {
            get { return m_OpenNum; }
        }

        public int CloseNum
        {
            get { return m_CloseNum; }
        }

        public IDbConnection InnerConnection
        {
            get { return innerConnection; }
            set { innerConnection = value; }
        }

        #region 工厂方法

        public static DbConnectionManager Instance(string ConnectionString, CreateConnectionHandler handler)
        {
            // A second call with the same connection string in the same context returns the stored
            // manager and ignores handler.
            DbConnectionManager manager = PismireContext.Current[string.Format(Key, ConnectionString)] as DbConnectionManager;
            if (manager != null)
            {
                return manager;
            }

            // handler runs only on a miss, and the new manager is stored in the context before it
            // is returned.
            manager = new DbConnectionManager(handler());
            if (manager != null)
            {
                PismireContext.Current[string.Format(Key, ConnectionString)] = manager;
                return manager;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Private, so managers come only from Instance, which keeps one manager per context and
        /// connection string.
        /// </summary>
        private DbConnectionManager(IDbConnection connection)
        {
            innerConnection = connection;
        }

        #region IDbConnection 成员

        public string ConnectionString
        {
            get
            {
                return innerConnection.ConnectionString;
            }
            set
            {
                innerConnection.ConnectionString = value;
            }
        }

        public int ConnectionTimeout
        {
            get { return innerConnection.ConnectionTimeout; }
        }

        public string Database
        {
            get { return innerConnection.Database; }
        }

        public ConnectionState State
        {
            get { return innerConnection.State; }
        }

        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return innerConnection.BeginTransaction(il);
        }

        public IDbTransaction BeginTransaction()
        {
            return innerConnection.BeginTransaction();
        }

        public void ChangeDatabase(string databaseName)
        {
            innerConnection.ChangeDatabase(databaseName);
        }

        public IDbCommand CreateCommand()
        {
            return innerConnection.CreateCommand();
        }

        /// <summary>
        /// 准备Connection, 此publis方法用户本类外部调用, 该方法不会触发真正的打开数据库链接的动作.
        /// 测方法需要和Close方法对应使用，
        /// 本类内所有对Close的操作都需要使用Close(false)来调用.
        /// 而外部类需要调用Close()来结束数据库链接.
        /// </summary>
        public void Prepare()
        {
            // Raises the count without opening, so the matching Close still balances it.
            Open(false);
        }

        /// <summary>
        /// 打开Connection，此public方法用于外部调用，该方法会触发打开数据库链接的动作.
        /// </summary>
        public void Open()
        {
            Open(true);
        }

        /// <summary>
        /// 打开Connection, 该方法用于内部调用. 
        /// 本类内的所有对Open的调用都需要使用Open(false)来调用.
        /// 而外部类需要调用Open()来打开数据库链接.
        /// </summary>
        /// <param name="NowOpen">是否立即打开数据库链接. 如果为FALSE,则该方法不会触发真正的打开数据库链接.</param>
        public void Open(bool NowOpen)
        {
            // Locking the instance keeps the count update and the open check atomic across threads
            // that share this manager.
            lock (this)
            {
                m_PrepareNum++;
                ConnectionNum++;
                // Only a Closed connection is opened, so an Open on an open connection just raises
                // the count. Example: Prepare, Open, Close, Close takes the count to 1, 2, 1, 0;
                // the connection opens once and closes at the last Close.
                if (NowOpen && innerConnection.State == ConnectionState.Closed)
                {
                    innerConnection.Open();
                    m_OpenNum++;
                }
            }
        }

        /// <summary>
        /// 关闭Connection, 和Open()对应使用
        /// </summary>
        public void Close()
        {
            // This is a counted release; it closes the real connection only when no other use is
            // outstanding.
            Close(false);
        }

        /// <summary>
        /// 关闭Connection, 和Open(bool)对应使用
        /// </summary>
        /// <param name="NowClose">如果ConnectionNum不为0,是否关闭. (一般情况不要出现ConnectionNum不为0还执行Close,如果是,就需要设置为true)</param>
        public void Close(bool NowClose)
        {
            lock (this)
            {
                ConnectionNum--;
                // NowClose forces the close while other uses are still outstanding. In either case
                // only an Open connection is closed.
                if (ConnectionNum == 0 || NowClose)
                {
                    if (innerConnection != null)
                    {
                        if (innerConnection.State == ConnectionState.Open)
                        {
                            innerConnection.Close();
                            m_CloseNum++;
                        }
                    }
                }
                // An unmatched Close takes the count from 0 to -1. Since -1 is not 0 and the close
                // is not forced, nothing is closed, and the count is reset to 0 here.
                if (ConnectionNum < 0)
                {
                    ConnectionNum = 0;
                }
            }
        }

        internal void DisposeConnection()
        {
            // Forces the close whatever the count, then drops the reference to the inner
            // connection.
            Close(true);
            innerConnection = null;
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Dispose forces the close through DisposeConnection instead of doing a counted Close.
            DisposeConnection();
        }

        #endregion
    }
}
