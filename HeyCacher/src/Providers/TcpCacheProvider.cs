/*
 * Implements a cache provider that stores items on a remote cache server over TCP, while keeping
 * each key's expiration policies locally in ExpirationItemTable. Initialize reads settings, builds
 * an ObjectPool of NetClient connections from a NetClientParam, and starts a background scheduler
 * that a timer polls to scavenge expired items. Each operation borrows a NetClient from the pool,
 * sends one framed command through NetClient.Send, and returns the client in a finally block.
 * Reads and removals first check the key's local expiration entry while holding that entry's
 * Monitor lock. Server replies are judged by their first character, where '1' means success, or
 * parsed as a count or as a serialized CacheItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Net.Sockets;
using System.Threading;

using Caltenix;
using Caltenix.Pool;

using HeyCacher.Components;
using HeyCacher.Components.Expirations;
using HeyCacher.Components.Scavenger;

namespace HeyCacher.Providers
{
    public class TcpCacheProvider : CacheProvider
    {

        /// <summary>
        /// Shared by every operation and stays null if construction fails in Initialize; each
        /// borrower must give its NetClient back with FreeObject.
        /// </summary>
        ObjectPool<NetClient> pool;


        public override void Initialize(string name, NameValueCollection config)
        {
            // These defaults apply when a key is absent from config; NetClientParam repeats the
            // same connection defaults in its field initializers.
            int ScavengInSeconds = 10;                  //扫描删除过期项的扫描器扫描时间间隔。

            int PoolCreateSize = 2;                     //连接池，默认创建的连接数量。
            int PoolMaxSize = 100;                      //连接池，允许创建的最大连接数量。
            String ServerAddress = "127.0.0.1";         //远程缓存服务器IP地址。
            int Port = 8750;                            //远程缓存服务器Port端口。
            int ReConnectTimespan = 60;                 //如果与远程缓存服务器网络中断，此选项定义间隔指定时间后再次尝试连接。
            int SendTimeout = -1;                       //默认值为 -1，这表示没有超时对象。 指定超时后 StreamSocket 将处于阻止模式。
            int ReceiveTimeout = -1;                    //默认值为 -1，这表示没有超时对象。 指定超时后 StreamSocket 将处于阻止模式。
            int SendBufferSize = -1;                    //默认值为 -1，这表示没有设置对象。 仅允许为流套接字正整数。

            // The base class sees the full config before the keys handled below are removed from
            // it.
            base.Initialize(name, config);

            // Keys are parsed in this order, and a value that int.Parse rejects ends the whole
            // block. For example, PoolMaxSize="abc" keeps a valid PoolCreateSize already read, but
            // leaves PoolMaxSize at 100 and ServerAddress, Port and every later setting at their
            // defaults.
            try
            {
                if (config != null)
                {
                    if (config["PoolCreateSize"] != null)
                    {
                        PoolCreateSize = int.Parse(config["PoolCreateSize"]);
                        config.Remove("PoolCreateSize");
                    }

                    if (config["PoolMaxSize"] != null)
                    {
                        PoolMaxSize = int.Parse(config["PoolMaxSize"]);
                        config.Remove("PoolMaxSize");
                    }

                    if (config["ServerAddress"] != null)
                    {
                        ServerAddress = config["ServerAddress"];
                        config.Remove("ServerAddress");
                    }

                    if (config["Port"] != null)
                    {
                        Port = int.Parse(config["Port"]);
                        config.Remove("Port");
                    }

                    if (config["ReConnectTimespan"] != null)
                    {
                        ReConnectTimespan = int.Parse(config["ReConnectTimespan"]);
                        config.Remove("ReConnectTimespan");
                    }

                    if (config["SendTimeout"] != null)
                    {
                        SendTimeout = int.Parse(config["SendTimeout"]);
                        config.Remove("SendTimeout");
                    }

                    if (config["ReceiveTimeout"] != null)
                    {
                        ReceiveTimeout = int.Parse(config["ReceiveTimeout"]);
                        config.Remove("ReceiveTimeout");
                    }

                    if (config["SendBufferSize"] != null)
                    {
                        SendBufferSize = int.Parse(config["SendBufferSize"]);
                        config.Remove("SendBufferSize");
                    }

                    if (config["ScavengInSeconds"] != null)
                    {
                        ScavengInSeconds = int.Parse(config["ScavengInSeconds"]);
                        config.Remove("ScavengInSeconds");
                    }

                }
            }
            catch
            { }

            // If the pool constructor throws, the exception is swallowed and pool stays null.
            try
            {
                NetClientParam param = new NetClientParam(ServerAddress, Port, ReConnectTimespan, SendTimeout, ReceiveTimeout, SendBufferSize, base.Encoding);
                pool = new ObjectPool<NetClient>(param, PoolCreateSize, PoolMaxSize);
            }
            catch
            { }

            // The scheduler runs ExpirationTask against this provider; the timer calls its
            // ExpirationTimeoutExpired handler, with ScavengInSeconds (10 by default) as the
            // polling interval.
            BackgroundScheduler expirationScheduler = new BackgroundScheduler(new ExpirationTask(this));
            expirationScheduler.Start();

            ScavengerTimer expirationPollTimer = new ScavengerTimer();
            expirationPollTimer.StartPolling(new System.Timers.ElapsedEventHandler(expirationScheduler.ExpirationTimeoutExpired), ScavengInSeconds);
        }



        /// <summary>
        /// Asks the server for its item count and parses the decimal reply; any exception, empty
        /// reply or non-numeric reply yields -1.
        /// </summary>
        public override int Count
        {
            get
            {
                string response = string.Empty;
                NetClient netClient = null;
                try
                {
                    netClient = pool.Get();
                    // No payload and no tack are sent, so the request is only the 36-byte header
                    // plus the ASCII command.
                    response = base.Encoding.GetString(netClient.Send("Count", null, null, base.XmlSerialize, false));
                }
                catch
                { }
                finally
                {
                    if (netClient != null)
                        pool.FreeObject(netClient);
                }

                int c = -1;
                if (!int.TryParse(response, out c)) c = -1;
                return c;
            }
        }

        /// <summary>
        /// Returns true only when the reply starts with '1'; a failed exchange is logged and leaves
        /// response empty, which reads as false.
        /// </summary>
        public override bool Contains(String Key, CacheTack cacheTack)
        {
            string response = string.Empty;
            NetClient netClient = null;
            try
            {
                netClient = pool.Get();
                response = base.Encoding.GetString(netClient.SendString("Contains", Key, cacheTack, base.XmlSerialize, false));
            }
            catch (Exception ex)
            {
                Caches.log.Error("执行Tcp缓存客户端中的Contains方法时出现未知错误。", ex);
            }
            finally
            {
                if (netClient != null)
                    pool.FreeObject(netClient);
            }
            return !string.IsNullOrEmpty(response) && response[0] == '1';
        }

        /// <summary>
        /// An expired item is removed both locally and on the server, and null is returned.
        /// Otherwise the entry is touched and the item is read from the server.
        /// </summary>
        public override CacheItem GetCacheItem(String Key, CacheTack cacheTack)
        {
            ExpirationItem expirationItem = null;
            bool lockTaken;

            // The table's SyncRoot is held only long enough to look up the entry and try its
            // Monitor. It is then released and the thread spins with Sleep(0) until TryEnter
            // succeeds, so the table is never held while waiting on an item another thread owns.
            while (true)
            {
                lock (ExpirationItemTable.SyncRoot)
                {
                    if (!ExpirationItemTable.ContainsKey(Key))
                    {
                        // 等锁期间该项已被移除，不能再退出它的锁
                        expirationItem = null;
                        break;
                    }

                    // A key with no entry has no local expirations and goes straight to the server
                    // with no item lock held.
                    expirationItem = (ExpirationItem)ExpirationItemTable[Key];
                    lockTaken = Monitor.TryEnter(expirationItem);
                }
                if (!lockTaken)
                    Thread.Sleep(0);
                if (lockTaken)
                    break;
            }

            if (expirationItem != null)
            {
                // The item lock is held across the remote removal, so a concurrent Get or Remove
                // of the same key waits in its spin loop until Monitor.Exit.
                if (expirationItem.HasExpired())
                {
                    expirationItem.TouchedByUserAction(true);
                    ExpirationItemTable.Remove(Key);
                    realRemove(Key, cacheTack);
                    Monitor.Exit(expirationItem);
                    return null;
                }
            }

            if (expirationItem != null)
            {
                // false marks an ordinary access rather than a removal; the lock is released
                // before the network read, so innerGet runs without it.
                expirationItem.TouchedByUserAction(false);
                Monitor.Exit(expirationItem);
            }
            return innerGet(Key, cacheTack);
        }

        /// <summary>
        /// Sends Get, or Get_C under DataCompress, and deserializes the reply with the same
        /// XmlSerialize and DataCompress flags used for writing. A network failure leaves responses
        /// null; any deserialization failure, including on that null, is logged and null is
        /// returned.
        /// </summary>
        private CacheItem innerGet(string Key, CacheTack cacheTack)
        {
            byte[] responses = null;
            NetClient netClient = null;
            string Cmd;
            try
            {
                Cmd = "Get";
                if (DataCompress)
                    Cmd += "_C";

                netClient = pool.Get();
                responses = netClient.SendString(Cmd, Key, cacheTack, base.XmlSerialize, base.DataCompress);
            }
            catch (Exception ex)
            {
                Caches.log.Error("执行Tcp缓存客户端中的innerGet方法时出现未知错误。", ex);
            }
            finally
            {
                if (netClient != null)
                    pool.FreeObject(netClient);
            }

            CacheItem cacheItem = null;

            try
            {
                cacheItem = Serialization.Deserialize(responses, base.XmlSerialize, base.DataCompress) as CacheItem;
                // Matches the SerializeValue call that innerInsert makes before sending, so the
                // returned item's value is in deserialized form.
                cacheItem.DeserializeValue();
            }
            catch (Exception ex)
            {
                Caches.log.Error("执行Tcp缓存客户端中的innerGet方法，并在做反序列化操作的时候，出现未知错误。", ex);
            }

            return cacheItem;
        }

        /// <summary>
        /// Replace selects Set and otherwise Add, and both get the _C suffix under DataCompress, so
        /// a replacing write with compression sends Set_C. inserted becomes true and realValue is
        /// returned only when innerInsert gets a '1' reply.
        /// </summary>
        protected override object innerInsert(bool Replace, CacheItem ci, CacheTack cacheTack, out bool inserted)
        {
            inserted = false;

            string Cmd;
            if (Replace)
            {
                Cmd = "Set";
                // 覆盖写入时旧的过期策略不再有效，由InsertCacheItemExpiration按新的登记
                ExpirationItemTable.Remove(ci.Key);
            }
            else
            {
                // For Add, any existing entry for the key is kept, because
                // InsertCacheItemExpiration registers only keys not yet in the table.
                Cmd = "Add";
            }

            if (DataCompress)
            {
                Cmd = Cmd + "_C";
            }

            CacheItem cacheItem = innerInsert(Cmd, ci, cacheTack);

            if (cacheItem == null)
                return null;

            inserted = true;
            return cacheItem.realValue;
        }

        /// <summary>
        /// Registers the local expiration entry before the network call, so the entry exists even
        /// when the server reply is not '1'. Returns ci on a '1' reply and null otherwise.
        /// </summary>
        private CacheItem innerInsert(string cmd, CacheItem ci, CacheTack cacheTack)
        {
            //注册远程过期项数组。
            ICacheItemExpiration[] RemoteExpirations;
            this.InsertCacheItemExpiration(ci.Key, ci.Priority, ci.RefreshAction, ci.Expirations, out RemoteExpirations);


            // The value is serialized into the item for transport, then DeserializeValue is called
            // again so ci is left in deserialized form for the caller.
            ci.SerializeValue();
            byte[] CacheItemByte = Serialization.Serialize(ci, base.XmlSerialize, base.DataCompress);
            ci.DeserializeValue();

            string response = string.Empty;
            NetClient netClient = null;
            try
            {
                netClient = pool.Get();
                byte[] result = netClient.Send(cmd, CacheItemByte, cacheTack, base.XmlSerialize, DataCompress);
                // A null result from Send, after a closed, broken or unparsable reply, leaves
                // response empty, and the insert is reported as failed.
                if (result != null)
                {
                    response = base.Encoding.GetString(result);
                }
            }
            catch (SocketException ex)
            {
                Caches.log.Error("执行Tcp缓存客户端中的innerInsert方法时出现SocketException错误。", ex);
            }
            catch (Exception ex)
            {
                Caches.log.Error("执行Tcp缓存客户端中的innerInsert方法时出现未知错误。", ex);
            }
            finally
            {
                if (netClient != null)
                    pool.FreeObject(netClient);
            }

            if (string.IsNullOrEmpty(response) || response[0] != '1')
                return null;

            return ci;
        }

        /// <summary>
        /// Each INetCacheItemExpiration whose AvailableIn passes Helper.ValidateAvailableIn is kept
        /// locally, and each that fails goes to RemoteExpirations. Any other non-null expiration is
        /// local, and null entries are dropped. With expirations null nothing is registered, so
        /// that key gets no table entry.
        /// </summary>
        private void InsertCacheItemExpiration(string key, CacheItemPriority priority, object RefreshAction,
            ICacheItemExpiration[] expirations, out ICacheItemExpiration[] RemoteExpirations)
        {
            RemoteExpirations = null;
            if (expirations == null)
                return;

            List<ICacheItemExpiration> CacheItemExpiration = new List<ICacheItemExpiration>();
            List<ICacheItemExpiration> RemoteCacheItemExpiration = new List<ICacheItemExpiration>();
            foreach (ICacheItemExpiration expiration in expirations)
            {
                if (expiration is INetCacheItemExpiration)
                {
                    bool available = Helper.ValidateAvailableIn(((INetCacheItemExpiration)expiration).AvailableIn());
                    if (available)
                    {
                        CacheItemExpiration.Add(expiration);
                    }
                    else
                    {
                        RemoteCacheItemExpiration.Add(expiration);
                    }
                }
                else
                {
                    if (expiration != null)
                        CacheItemExpiration.Add(expiration);
                }
            }

            // An empty list becomes null rather than a zero-length array, for both the local array
            // and RemoteExpirations.
            ICacheItemExpiration[] localExpirations = null;
            if (CacheItemExpiration.Count > 0)
            {
                localExpirations = new ICacheItemExpiration[CacheItemExpiration.Count];
                CacheItemExpiration.CopyTo(localExpirations);
            }

            if (RemoteCacheItemExpiration.Count > 0)
            {
                RemoteExpirations = new ICacheItemExpiration[RemoteCacheItemExpiration.Count];
                RemoteCacheItemExpiration.CopyTo(RemoteExpirations);
            }

            // Adding only when absent, under SyncRoot, keeps the first registration; for a Set,
            // innerInsert removes the old entry first so the new policies are registered.
            lock (ExpirationItemTable.SyncRoot)
            {
                if (!ExpirationItemTable.ContainsKey(key))
                    ExpirationItemTable.Add(key, new ExpirationItem(key, priority, RefreshAction, localExpirations));
            }
        }

        /// <summary>
        /// Removes the item on the server first. The local entry is touched and dropped only when
        /// the server confirms with '1', using the same lock-and-spin protocol as GetCacheItem.
        /// </summary>
        public override bool Remove(string Key, CacheTack cacheTack, CacheItemRemovedReason removalReason)
        {
            bool removed = realRemove(Key, cacheTack);

            if (removed)
            {
                ExpirationItem expirationItem = null;
                bool lockTaken;

                while (true)
                {
                    lock (ExpirationItemTable.SyncRoot)
                    {
                        if (!ExpirationItemTable.ContainsKey(Key))
                        {
                            expirationItem = null;
                            break;
                        }

                        expirationItem = (ExpirationItem)ExpirationItemTable[Key];
                        lockTaken = Monitor.TryEnter(expirationItem);
                    }
                    if (!lockTaken)
                        Thread.Sleep(0);
                    if (lockTaken)
                        break;
                }

                if (expirationItem != null)
                {
                    // true marks the touch as a removal, as in the expired branch of GetCacheItem.
                    expirationItem.TouchedByUserAction(true);
                    ExpirationItemTable.Remove(Key);
                }

                if (expirationItem != null)
                    Monitor.Exit(expirationItem);
            }

            return removed;
        }

        /// <summary>
        /// Sends Remove with the key in the client's Encoding and no compression. Only a reply
        /// starting with '1' counts as removed, and exceptions are swallowed and read as false.
        /// ExpirationItemTable is left to the callers.
        /// </summary>
        private bool realRemove(string Key, CacheTack cacheTack)
        {
            string response = string.Empty;
            NetClient netClient = null;
            try
            {
                netClient = pool.Get();
                response = base.Encoding.GetString(netClient.SendString("Remove", Key, cacheTack, base.XmlSerialize, false));
            }
            catch
            { }
            finally
            {
                if (netClient != null)
                    pool.FreeObject(netClient);
            }

            if (string.IsNullOrEmpty(response) || response[0] != '1')
                return false;

            return true;
        }


        /// <summary>
        /// Clears the server, then drops every local expiration entry whether or not the remote
        /// Flush succeeded; the Flush reply itself is not examined.
        /// </summary>
        public override void Flush()
        {
            NetClient netClient = pool.Get();
            try
            {
                netClient.Send("Flush", null, null, base.XmlSerialize, false);
            }
            catch (Exception ex)
            {
                Caches.log.Error("执行Tcp缓存客户端中的Flush方法时出现未知错误。", ex);
            }
            finally
            {
                pool.FreeObject(netClient);
            }
            // Hashtable.Synchronized wraps the new table, giving the thread-safe access and
            // SyncRoot that the locking code in this class relies on.
            ExpirationItemTable = Hashtable.Synchronized(new Hashtable());
        }



        internal override IDictionaryEnumerator CreateEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }




        /// <summary>
        /// Settings carrier given to the ObjectPool and received by NetClient.Create; the
        /// constructor overwrites every field default.
        /// </summary>
        private class NetClientParam
        {
            private String m_ServerAddress = "127.0.0.1";
            private int m_Port = 8750;
            private int m_ReConnectTimespan = 60;
            private int m_SendTimeout = -1;
            private int m_ReceiveTimeout = -1;
            private int m_SendBufferSize = -1;

            /// <summary>
            /// Encoding.Unicode is only the initializer; the constructor replaces it with the
            /// provider's Encoding.
            /// </summary>
            private Encoding m_Encoding = Encoding.Unicode;

            public NetClientParam(string serverAddress, int port, int reConnectTimespan, int sendTimeout, int receiveTimeout, int sendBufferSize, Encoding encoding)
            {
                m_ServerAddress = serverAddress;
                m_Port = port;
                m_ReConnectTimespan = reConnectTimespan;

                m_SendTimeout = sendTimeout;
                m_ReceiveTimeout = receiveTimeout;
                m_SendBufferSize = sendBufferSize;

                m_Encoding = encoding;
            }

            public String ServerAddress
            {
                get { return m_ServerAddress; }
            }

            public int Port
            {
                get { return m_Port; }
            }

            public int ReConnectTimespan
            {
                get { return m_ReConnectTimespan; }
            }

            public int SendTimeout
            {
                get { return m_SendTimeout; }
            }

            public int ReceiveTimeout
            {
                get { return m_ReceiveTimeout; }
            }

            public int SendBufferSize
            {
                get { return m_SendBufferSize; }
            }

            public Encoding Encoding
            {
                get { return m_Encoding; }
            }
        }

        /// <summary>
        /// One pooled TCP connection to the cache server. Create stores the NetClientParam; the
        /// socket is opened lazily by the first Send and reopened by a later Send once it is found
        /// disconnected.
        /// </summary>
        private class NetClient : IDynamicObject<NetClient>, IDisposable
        {
            private TcpClient m_tcpClient;

            private NetworkStream networkStream;

            /// <summary>
            /// Set only when Create receives a NetClientParam; IsValidate reports it.
            /// </summary>
            private bool m_IsValidate = false;

            /// <summary>
            /// Serializes whole request and reply exchanges on this connection, so replies to two
            /// callers cannot interleave.
            /// </summary>
            private object SyncLock = new object();

            private NetClientParam m_param = null;

            private Encoding m_Encoding;

            /// <summary>
            /// Starts at DateTime.MinValue, so the first connection attempt is never held back by
            /// ReConnectTimespan.
            /// </summary>
            private DateTime lastConnectFailTime;





            #region > IDynamicObject<NetClient> <

            public bool IsValidate()
            {
                return m_IsValidate;
            }

            public Encoding Encoding
            {
                set { m_Encoding = value; }
                get { return m_Encoding; }
            }

            /// <summary>
            /// Any other param, including null, leaves m_param null and the client not valid.
            /// </summary>
            public void Create(object param)
            {
                if (param != null && param is NetClientParam)
                {
                    m_param = (NetClientParam)param;
                    m_IsValidate = true;
                    m_Encoding = m_param.Encoding;
                }
            }

            public NetClient GetInnerObject()
            {
                return this;
            }

            /// <summary>
            /// Flushes the stream if a connection has been opened; the socket itself stays open.
            /// </summary>
            public void Release()
            {
                if (networkStream != null)
                    networkStream.Flush();
            }

            #endregion





            /// <summary>
            /// Attempts a connection only when not connected and more than ReConnectTimespan
            /// seconds have passed since the last failure; with 60, a failure at time T blocks
            /// attempts until after T+60s. On failure the TcpClient is discarded and the error
            /// logged, and networkStream keeps whatever it held before.
            /// </summary>
            private void Connect()
            {
                if (m_tcpClient == null)
                    m_tcpClient = new TcpClient();

                if (!m_tcpClient.Connected && lastConnectFailTime.AddSeconds(m_param.ReConnectTimespan) < DateTime.Now)
                {
                    try
                    {
                        if (m_tcpClient == null)
                            m_tcpClient = new TcpClient();

                        // Non-positive settings, such as the -1 defaults, leave the TcpClient's
                        // own defaults in place.
                        if (m_param.SendTimeout > 0) m_tcpClient.SendTimeout = m_param.SendTimeout;
                        if (m_param.ReceiveTimeout > 0) m_tcpClient.ReceiveTimeout = m_param.ReceiveTimeout;
                        if (m_param.SendBufferSize > 0) m_tcpClient.SendBufferSize = m_param.SendBufferSize;
                        m_tcpClient.Connect(m_param.ServerAddress, m_param.Port);
                    }
                    catch (Exception ex)
                    {
                        lastConnectFailTime = DateTime.Now;
                        m_tcpClient = null;

                        Caches.log.Error("无法连接到远程缓存服务器：" + m_param.ServerAddress + ":" + m_param.Port + "。", ex);

                        return;
                    }

                    // Taken only after a successful Connect and reused by every Send until the
                    // next reconnect.
                    networkStream = m_tcpClient.GetStream();
                }
            }

            /// <summary>
            /// 将 Cmd 转换为 ASCII 码格式字符
            /// 将 CacheKey 按当前编码转换为字节，cacheTack 做序列化
            /// </summary>
            /// <param name="Cmd">发送命令</param>
            /// <param name="CacheKey">缓存项的键</param>
            /// <param name="cacheTack">缓存标签</param>
            /// <returns></returns>
            public byte[] SendString(string Cmd, string CacheKey, CacheTack cacheTack , bool XmlSerialize, bool DataCompress)
            {
                // The key uses the client's Encoding, while the command is always encoded as ASCII
                // in Send.
                byte[] byteCacheKey = m_Encoding.GetBytes(CacheKey);
                return Send(Cmd, byteCacheKey, cacheTack, XmlSerialize, DataCompress);
            }

            /// <summary>
            /// Request layout is a 36-byte header of three ASCII decimal fields at offsets 0, 12
            /// and 24, holding the command, payload and tack lengths, with unused header bytes left
            /// zero. The command, payload and tack bytes follow. Example: Get with a 5-byte key and
            /// no tack gives 44 bytes, with "3", "5" and "0" in the three fields.
            /// </summary>
            public byte[] Send(string Cmd, byte[] byteCacheItem, CacheTack cacheTack, bool XmlSerialize, bool DataCompress)
            {
                // Runs before SyncLock is taken, and leaves the connection unchanged while the
                // reconnect interval has not elapsed.
                Connect();

                lock (SyncLock)
                {
                    // 第三方传入数据的长度
                    int length = 0;
                    // 缓存标签数据的长度
                    int tackLength = 0;
                    // 已接收的数据长度
                    int received = 0;
                    // 服务端发送过来数据的总长度
                    int total = 0;
                    byte[] returnValue = null;
                    //命令名
                    byte[] CmdByte = System.Text.Encoding.ASCII.GetBytes(Cmd);
                    byte[] TackByte = null;
                    if (cacheTack != null)
                    { TackByte = Serialization.Serialize(cacheTack, XmlSerialize, DataCompress); }


                    if (byteCacheItem != null)
                    { length = byteCacheItem.Length; }
                    if (TackByte != null)
                    { tackLength = TackByte.Length; }

                    byte[] CmdLengthByte = System.Text.Encoding.ASCII.GetBytes(CmdByte.Length.ToString());
                    byte[] lengthBytes = System.Text.Encoding.ASCII.GetBytes(length.ToString());
                    byte[] tackLengthBytes = System.Text.Encoding.ASCII.GetBytes(tackLength.ToString());
                    byte[] data = new byte[36 + CmdByte.Length + length + tackLength];

                    //命令长度记录
                    System.Buffer.BlockCopy(CmdLengthByte, 0, data, 0, CmdLengthByte.Length);

                    // 将要发送的数据长度保存到 缓存 字节数组里
                    System.Buffer.BlockCopy(lengthBytes, 0, data, 12, lengthBytes.Length);

                    // 将缓存标签数据的长度保存到 缓存 字节数组里
                    System.Buffer.BlockCopy(tackLengthBytes, 0, data, 24, tackLengthBytes.Length);

                    //命令
                    System.Buffer.BlockCopy(CmdByte, 0, data, 36, CmdByte.Length);

                    //缓存项
                    if (byteCacheItem != null)
                        System.Buffer.BlockCopy(byteCacheItem, 0, data, 36 + CmdByte.Length, byteCacheItem.Length);

                    //缓存标签
                    if (TackByte != null)
                        System.Buffer.BlockCopy(TackByte, 0, data, 36 + CmdByte.Length + length, TackByte.Length);


                    networkStream.Write(data, 0, data.Length);
                    // The reply starts with 12 bytes holding an ASCII decimal total length,
                    // followed by that many body bytes, which are gathered into returnValue over
                    // as many reads as needed.
                    while (true)
                    {
                        try
                        {
                            if (total == 0)
                            {
                                data = new byte[12];
                                length = networkStream.Read(data, 0, 12);
                                // A closed stream, an unparsable header or a non-positive total
                                // ends the exchange with returnValue still null.
                                if (length <= 0)
                                { break; }
                                bool parsed = int.TryParse(System.Text.Encoding.ASCII.GetString(data), out total);
                                if (!parsed)
                                { break; }

                                if (total <= 0)
                                { break; }

                                returnValue = new byte[total];
                            }

                            // Each read asks for up to the socket's receive buffer size, and bytes
                            // are appended at offset received until received equals total. For
                            // example, a total of 10000 arriving as 8192 and then 1808 bytes
                            // completes on the second read.
                            data = new byte[m_tcpClient.ReceiveBufferSize];
                            length = networkStream.Read(data, 0, m_tcpClient.ReceiveBufferSize);
                            if (length > 0)
                            {
                                Buffer.BlockCopy(data, 0, returnValue, received, length);
                                received += length;
                                if (received == total)
                                {
                                    total = 0;
                                    received = 0;

                                    //↓↓↓ WHILE ↓↓↓ TRUE ↓↓↓ LOOP ↓↓↓ BREAK ↓↓↓
                                    break;
                                }
                            }
                            else
                            {
                                // 服务端在应答未收全时结束了连接
                                returnValue = null;
                                break;
                            }
                        }
                        catch (System.IO.IOException ex)
                        {
                            // Socket failures wrapped in an IOException end the exchange; other
                            // IOExceptions are logged and the loop reads again.
                            if (ex.InnerException is System.Net.Sockets.SocketException)
                            {
                                Caches.log.Error("Tcp缓存客户端的通讯组件内出现SocketException错误", ex.InnerException);
                                break;
                            }
                            Caches.log.Error("Tcp缓存客户端的通讯组件内出现IOException错误", ex);
                        }
                        catch (SocketException ex)
                        {
                            Caches.log.Error("Tcp缓存客户端的通讯组件内出现SocketException错误", ex);
                            break;
                        }
                        catch (Exception ex)
                        {
                            Caches.log.Error("Tcp缓存客户端的通讯组件内出现未知错误", ex);
                            break;
                        }
                    }
                    return returnValue;
                }
            }

            /// <summary>
            /// Sends a quit command with no payload or tack through the usual framing, then closes
            /// the stream and the socket.
            /// </summary>
            public void Dispose()
            {
                Send("quit", null, null, false, false);
                networkStream.Close();
                m_tcpClient.Close();
            }

        }

    }
}
