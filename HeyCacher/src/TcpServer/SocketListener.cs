/*
 * Accepts TCP connections on one endpoint and runs each through a ClientHandlers object, capping
 * how many run at once. Start opens the TcpListener, then starts two threads: StartListening
 * blocks on AcceptTcpClient and appends a handler per connection to Requests, while QueueCheck
 * polls that list every 100 ms, starting Ready handlers while fewer than ListenerThreadNum are
 * running and dropping Closed ones. Both threads share Requests under syncRequests. Stop clears
 * NeedQueueCheck, stops the listener so the blocked accept ends, waits for the checker thread,
 * then stops every handler still in the list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using HeyCacher.TcpServer;
using HeyCacher.Components;

#endregion


namespace HeyCacher.TcpServer
{
    /// <summary>
    /// 这个类用于监听本地计算机的指定端口
    /// 当有客户端发起请求的时候，根据自定义的命令处理请求的操作
    /// The class receives client requests
    /// It creates a new ClientHandlers for each new client.
    /// </summary>
    public class SocketListener
    {
        #region 私有变量

        /// <summary>
        /// StopListening joins QueueCheckThread; ListeningThread is not joined and ends when
        /// listener.Stop makes the pending AcceptTcpClient throw.
        /// </summary>
        private Thread QueueCheckThread;
        private Thread ListeningThread;

        private TcpListener listener;

        private IPEndPoint m_ListenerPoint;

        private Encoding m_Encoding;


        /// <summary>
        /// Holds handlers in every state, from queued to closed; the accept thread adds and
        /// QueueCheck starts and removes, both under syncRequests.
        /// </summary>
        private List<ClientHandlers> Requests = new List<ClientHandlers>();

        private object syncRequests = new object();

        /// <summary>
        /// 处理请求的线程总数
        /// </summary>
        private int m_ListenerThreadNum = 10;

        /// <summary>
        /// 线程使用计数器
        /// </summary>
        private int m_CurrentThreadNum = 0;

        /// <summary>
        /// 线程同步对象
        /// </summary>
        private object syncCurrentThreadNum = new object();

        /// <summary>
        /// 队列检查的标记
        /// </summary>
        private bool m_NeedQueueCheck = false;

        /// <summary>
        /// 是否使用xml序列化和反序列化
        /// </summary>
        private bool _XmlSerialize = false;

        #endregion

        #region 公开属性

        /// <summary>
        /// 监听的IP终结点
        /// </summary>
        public IPEndPoint ListenerPoint
        {
            get
            {
                return m_ListenerPoint;
            }
        }

        /// <summary>
        /// 处理请求的线程总数
        /// </summary>
        public int ListenerThreadNum
        {
            get
            {
                return m_ListenerThreadNum;
            }
            private set
            {
                m_ListenerThreadNum = value;
            }
        }


        /// <summary>
        /// 线程使用计数器
        /// </summary>
        public int CurrentThreadNum
        {
            get
            {
                return m_CurrentThreadNum;
            }
            private set
            {
                // The lock covers only the assignment, so "CurrentThreadNum += 1" is a separate
                // read and write; it stays consistent because only QueueCheck changes the count,
                // inside syncRequests.
                lock (syncCurrentThreadNum)
                {
                    m_CurrentThreadNum = value;
                }
            }
        }

        /// <summary>
        /// 队列检查的标记
        /// </summary>
        public bool NeedQueueCheck
        {
            // Serves as the running flag: QueueCheck loops while it is true, and StartListening
            // reads it to tell a shutdown exception from a real failure.
            get
            {
                return m_NeedQueueCheck;
            }
            private set
            {
                m_NeedQueueCheck = value;
            }
        }

        /// <summary>
        /// 编码格式
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                return m_Encoding;
            }
            private set
            {
                m_Encoding = value;
            }
        }

        /// <summary>
        /// 是否使用xml序列化和反序列化
        /// </summary>
        public bool XmlSerialize
        {
            get
            {
                return _XmlSerialize;
            }
            private set
            {
                _XmlSerialize = value;
            }
        }


        #endregion

        #region 公开可用方法


        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="ListenerIPAddress">要监听的IP地址</param>
        /// <param name="portNum">要监听的端口号</param>
        /// <param name="maxThreadNum">处理请求的线程总数</param>
        /// <param name="encoding">编码格式</param>
        /// <param name="xmlSerialize">是否使用xml序列化和反序列化</param>
        public SocketListener(string ListenerIPAddress, int portNum, int maxThreadNum, Encoding encoding, bool xmlSerialize)
        {
            ListenerThreadNum = maxThreadNum;
            Encoding = encoding;
            XmlSerialize = xmlSerialize;

            IPAddress address;
            // An empty or unparsable address falls back to all interfaces; for example "localhost"
            // fails IPAddress.TryParse, so the listener binds to IPAddress.Any.
            if (string.IsNullOrEmpty(ListenerIPAddress) || !IPAddress.TryParse(ListenerIPAddress, out address))
            {
                address = IPAddress.Any;
            }
            m_ListenerPoint = new IPEndPoint(address, portNum);

        }

        public SocketListener()
        {
            // Takes the same values from the "TcpCacheServer" section of Caches.config; the cast
            // requires that section to be handled by TcpCacheServerSectionHandler.
            TcpCacheServerSectionHandler currentHandler = (TcpCacheServerSectionHandler)Caches.config.GetSection("TcpCacheServer");
            ListenerThreadNum = currentHandler.ListenerThreadNum;
            Encoding = currentHandler.Encoding;
            XmlSerialize = currentHandler.XmlSerialize;

            IPAddress address;
            if (string.IsNullOrEmpty(currentHandler.ListenerIPAddress) || !IPAddress.TryParse(currentHandler.ListenerIPAddress, out address))
            {
                address = IPAddress.Any;
            }
            m_ListenerPoint = new IPEndPoint(address, currentHandler.ListenerPortNum);
        }
       

        /// <summary>
        ///  Starts listeting to the port
        /// </summary>
        public void Start()
        {
            try
            {
                // A bind failure, such as a port already in use, is logged as fatal and rethrown
                // before any thread is started.
                listener = new TcpListener(ListenerPoint);
                listener.Start();
            }
            catch (Exception ex)
            {
                Caches.log.Fatal("启动Tcp监听的时候出现致命错误，这将导致服务无法启动。", ex);
                throw;
            }
            // Set before the threads start, otherwise QueueCheck would see false and return at
            // once.
            NeedQueueCheck = true;
            QueueCheckThread = new Thread(new ThreadStart(QueueCheck));
            QueueCheckThread.Start();
            ListeningThread = new Thread(new ThreadStart(StartListening));
            ListeningThread.Start();
            Caches.log.Info(string.Format("HeyCache Server 开始运行，最大并发任务为{0}个，监听地址为{1}:{2}，编码格式为{3}，使用{4}作为序列化方式。", ListenerThreadNum, ListenerPoint.Address.ToString(), ListenerPoint.Port, Encoding, XmlSerialize.ToString()));
        }

        /// <summary>
        /// Stops listeting to the port
        /// </summary>
        public void Stop()
        {
            //cancel the listener thread
            StopListening();
            Caches.log.Info("HeyCache Server 已停止。");
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// The method that does the actual work of the class
        /// </summary>
        private void StartListening()
        {
            try
            {
                while (true)
                {
                    //blocks until a client has connected to the server
                    TcpClient client = listener.AcceptTcpClient();

                    //queue a handler for the connected client
                    if (client != null)
                    {
                        // The handler is only queued here; QueueCheck starts it later, once it is
                        // Ready and a slot is free.
                        lock (syncRequests)
                        {
                            ClientHandlers Request = new ClientHandlers(client, Encoding, XmlSerialize);
                            Requests.Add(Request);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // After Stop, the blocked accept throws because the listener was stopped;
                // NeedQueueCheck is already false by then, so that expected exception is not
                // logged.
                if (NeedQueueCheck)
                    Caches.log.Fatal("添加任务队列的时候发生了错误，这个错误可能会引起系统的不稳定，请仔细检查。", ex);
            }
        }

        /// <summary>
        /// Terminate the StartListening thread 
        /// </summary>
        private void StopListening()
        {
            try
            {
                // Order matters: clearing the flag first keeps the accept thread's shutdown
                // exception silent and lets QueueCheck leave after its current pass, and the Join
                // waits for that pass so QueueCheck is no longer touching the list when it is
                // walked below.
                NeedQueueCheck = false;

                listener.Stop();

                QueueCheckThread.Join();

                // Handlers in any state are stopped, including Ready ones that QueueCheck never
                // started.
                foreach (ClientHandlers Request in Requests)
                {
                    Request.Stop();
                }
            }
            catch (Exception ex)
            {
                Caches.log.Fatal("添加任务队列的时候发生了错误，这个错误可能会引起系统的不稳定，请仔细检查。", ex);
            }
        }

        /// <summary>
        /// Starts queued client requests and removes closed ones
        /// </summary>
        private void QueueCheck()
        {
            while (NeedQueueCheck)
            {
                try
                {
                    lock (syncRequests)
                    {
                        // Walks backwards so that removing the item at i does not shift items not
                        // yet visited.
                        for (int i = Requests.Count - 1; i >= 0; i--)
                        {
                            ClientHandlers Request = Requests[i];
                            switch (Request.Status)
                            {
                                case ClientState.Ready:
                                    // With ListenerThreadNum 10 and 10 running, further Ready
                                    // handlers stay queued until Closed ones lower the count on
                                    // this or a later pass.
                                    if (CurrentThreadNum < ListenerThreadNum)
                                    {
                                        Request.Start();
                                        CurrentThreadNum += 1;
                                    }
                                    break;
                                case ClientState.Closed:
                                    Requests.Remove(Request);
                                    // Frees one slot; because the scan runs backwards, a Ready
                                    // handler at a lower index can take it in the same pass.
                                    CurrentThreadNum -= 1;
                                    break;
                            }
                        }
                    }
                    // Polling interval, so a new connection can wait about 100 ms before its
                    // handler starts.
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    // The error is logged and the loop keeps running while NeedQueueCheck is true.
                    Caches.log.Fatal("处理队列任务的时候发生了错误，这个错误可能会引起系统的不稳定，请仔细检查。", ex);
                }
            }
        }
        #endregion
    }
}//end of namespace
