/*
 * Serves one TCP connection of the cache server on its own thread. DataProcess reads each request
 * through a step machine: 12-byte ASCII length headers for the command, data and tracking parts,
 * then those parts themselves; CmdProcess then runs the command against Caches, and the reply goes
 * out as a 12-byte length header plus body. Sizes, buffers, Cmd and the current step are instance
 * fields shared by the steps and CmdProcess. Malformed headers or commands return the loop to the
 * first step; quit, a closed peer or a socket error end it and close the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HeyCacher.Components;

namespace HeyCacher.TcpServer
{
    /// <summary>
    /// One instance per accepted client; parsing state lives in fields so that a single request can
    /// span many loop passes.
    /// </summary>
    public class ClientHandlers
    {
        private TcpClient Client;
        private Thread ClientThread;
        /// <summary>
        /// Loop guard for DataProcess: set by Start, cleared by Stop, and tested before every step.
        /// </summary>
        private bool ContinueProcess = false;
        private Encoding m_Encoding;
        /// <summary>
        /// Passed as the mode argument to every Caltenix.Serialization call in CmdProcess, for both
        /// items and tracking data.
        /// </summary>
        private bool XmlSerialize = false;

        /// <summary>
        /// Parsed from the three length headers; ReceiveCmdSize sizes the command read, the other
        /// two size the body buffers.
        /// </summary>
        private int ReceiveCmdSize = 0;
        private int ReceiveDataSize = 0;
        private int ReceiveTrckSize = 0;

        /// <summary>
        /// Allocated only when the matching size is positive, otherwise left null; a null tracking
        /// buffer makes CmdProcess pass no CacheTack.
        /// </summary>
        private byte[] ReceiveDataBytes = null;
        private byte[] ReceiveTrckBytes = null;

        /// <summary>
        /// Written by CheckCmd during the command step and read by the quit check and CmdProcess.
        /// </summary>
        private CmdType Cmd = CmdType.None;

        private DataProcessStep currentDPS = DataProcessStep.ReadCmdSize;

        public ClientHandlers(TcpClient ClientSocket, Encoding encoding, bool xmlSerialize)
        {
            Client = ClientSocket;
            m_Encoding = encoding;
            XmlSerialize = xmlSerialize;
        }

        /// <summary>
        /// 启动数据处理线程
        /// </summary>
        public void Start()
        {
            // The flag is set before the thread starts so the loop condition already holds on
            // entry.
            ContinueProcess = true;
            ClientThread = new Thread(new ThreadStart(DataProcess));
            ClientThread.Start();
        }

        /// <summary>
        /// 停止数据处理线程
        /// </summary>
        public void Stop()
        {
            // Cleared first so the loop stops at its next check once the blocked read returns.
            ContinueProcess = false;
            if (ClientThread != null && ClientThread.IsAlive)
            {
                // 关闭连接，使阻塞中的读取返回
                Client.Close();
                // Waits until DataProcess has left its loop and closed the stream and client.
                ClientThread.Join();
            }
        }

        /// <summary>
        /// 获取当前客户端状态
        /// </summary>
        public int Status
        {
            get
            {
                // Checks run in order, so a cleared flag reports Ready even while the thread is
                // still finishing, and a live thread wins over the connection check.
                if (!ContinueProcess)
                {
                    return ClientState.Ready;
                }
                else if (ClientThread != null && ClientThread.IsAlive)
                {
                    return 2;
                }
                else if (ClientThread == null || !Client.Connected)
                {
                    return ClientState.Closed;
                }
                else
                { 
                    return 0;
                }
            }
        }

        /// <summary>
        /// Runs on ClientThread until ContinueProcess is false or ClientClosed is set; each pass
        /// executes exactly one step, and partial body reads resume on later passes.
        /// </summary>
        private void DataProcess()
        {
            int ReadSize = 0;
            int ChunkSize = 0;
            // Counters live outside the loop so a body read spread over several passes keeps its
            // offset; ChunkSize is shared by the data and tracking steps and reset to 0 when each
            // finishes.
            int DataReceived = 0;
            int TrckReceived = 0;
            // 客户端断开或发送quit后结束处理
            bool ClientClosed = false;

            byte[] ReadBytes;
            byte[] replyToClient;

            NetworkStream ns;

            // With no client the method returns at once and nothing is closed.
            if (Client != null)
            {
                ns = Client.GetStream();

                while (ContinueProcess && !ClientClosed)
                {
                    try
                    {
                        switch (currentDPS)
                        {
                            case DataProcessStep.ReadCmdSize:
                                ReadBytes = new byte[12];
                                ReadSize = ReadFull(ns, ReadBytes, 12);

                                // ReadFull returns 0 only when its very first read gets nothing,
                                // i.e. the peer closed before a new request, so the loop ends
                                // instead of resetting.
                                if (ReadSize <= 0)
                                {
                                    ClientClosed = true;
                                    break;
                                }

                                string strCmdSize = Caltenix.Text.Encoding.Main.ByteToString(ReadBytes, Encoding.ASCII);
                                // A header that decodes to text such as 000000000003 gives a
                                // command size of 3; text that is not an integer sends the loop
                                // back to read the next 12 bytes as a fresh header, keeping the
                                // connection open.
                                if (!int.TryParse(strCmdSize, out ReceiveCmdSize))
                                {
                                    Caches.log.Warn("获取到的命令长度格式非法，判定为非法请求，strCmdSize为：" + strCmdSize);
                                    Reset();
                                    break;
                                }

                                Next();
                                break;
                            case DataProcessStep.ReadDataSize:
                                ReceiveDataBytes = null;
                                ReadBytes = new byte[12];
                                ReadSize = ReadFull(ns, ReadBytes, 12);

                                if (ReadSize <= 0)
                                {
                                    Caches.log.Warn("获取数据长度失败，判定为非法请求");
                                    Reset();
                                    break;
                                }

                                string strDataSize = Caltenix.Text.Encoding.Main.ByteToString(ReadBytes, Encoding.ASCII);
                                if (!int.TryParse(strDataSize, out ReceiveDataSize))
                                {
                                    Caches.log.Warn("获取到的数据长度格式非法，判定为非法请求，strDataSize为：" + strDataSize);
                                    Reset();
                                    break;
                                }

                                // Zero or negative sizes leave the buffer null, and the data step
                                // then moves straight on.
                                if (ReceiveDataSize > 0)
                                {
                                    ReceiveDataBytes = new byte[ReceiveDataSize];
                                }

                                Next();
                                break;
                            case DataProcessStep.ReadTrckSize:
                                ReceiveTrckBytes = null;
                                ReadBytes = new byte[12];
                                ReadSize = ReadFull(ns, ReadBytes, 12);

                                if (ReadSize <= 0)
                                {
                                    Caches.log.Warn("获取数据长度失败，判定为非法请求");
                                    Reset();
                                    break;
                                }

                                string strTrckSize = Caltenix.Text.Encoding.Main.ByteToString(ReadBytes, Encoding.ASCII);
                                if (!int.TryParse(strTrckSize, out ReceiveTrckSize))
                                {
                                    Caches.log.Warn("获取到的数据长度格式非法，判定为非法请求，strDataSize为：" + strTrckSize);
                                    Reset();
                                    break;
                                }

                                if (ReceiveTrckSize > 0)
                                {
                                    ReceiveTrckBytes = new byte[ReceiveTrckSize];
                                }

                                Next();
                                break;
                            case DataProcessStep.ReadCmd:
                                // The size comes from the first header; if it is 0, ReadFull
                                // returns 0 without reading and the request is reset.
                                ReadBytes = new byte[ReceiveCmdSize];
                                ReadSize = ReadFull(ns, ReadBytes, ReceiveCmdSize);

                                if (ReadSize <= 0)
                                {
                                    Caches.log.Warn("获取命令数据失败，判定为非法请求");
                                    Reset();
                                    break;
                                }

                                string strCommand = Caltenix.Text.Encoding.Main.ByteToString(ReadBytes, Encoding.ASCII);
                                // CheckCmd also stores the parsed command in Cmd, which the quit
                                // check and CmdProcess rely on.
                                CmdStatus cmdStatus = CheckCmd(strCommand);
                                if (cmdStatus == CmdStatus.Error)
                                {
                                    Caches.log.Warn("获取到的命令格式无效，判定为非法请求，strCommand为：" + strCommand);
                                    Reset();
                                    break;
                                }

                                // Quit ends the loop before any reply is written; the stream and
                                // client are then closed below the loop.
                                if (Cmd == CmdType.Quit)
                                {
                                    Caches.log.Info("接到quit命令，退出处理");
                                    ClientClosed = true;
                                    break;
                                }

                                Next();
                                break;
                            case DataProcessStep.ReadData:
                                // No data announced: clear the counters so the tracking step
                                // starts fresh, and move on.
                                if (ReceiveDataSize <= 0)
                                {
                                    ChunkSize = 0;
                                    DataReceived = 0;
                                    Next();
                                    break;
                                }

                                if (ChunkSize == 0)
                                {
                                    // The first chunk is the smaller of the announced size and the
                                    // socket's ReceiveBufferSize.
                                    if (ReceiveDataSize <= Client.ReceiveBufferSize)
                                    {
                                        ChunkSize = ReceiveDataSize;
                                    }
                                    else
                                    {
                                        ChunkSize = Client.ReceiveBufferSize;
                                    }
                                }

                                ReadBytes = new byte[ChunkSize];
                                // Read may return fewer bytes than asked; the rest arrives on
                                // later passes at the offset kept in DataReceived.
                                ReadSize = ns.Read(ReadBytes, 0, ChunkSize);

                                // A zero-byte read means the peer closed mid-body, so the loop
                                // ends rather than resetting.
                                if (ReadSize <= 0)
                                {
                                    ClientClosed = true;
                                    break;
                                }

                                Buffer.BlockCopy(ReadBytes, 0, ReceiveDataBytes, DataReceived, ReadSize);
                                DataReceived += ReadSize;

                                if (DataReceived == ReceiveDataSize)
                                {
                                    DataReceived = 0;
                                    ChunkSize = 0;
                                    Next();
                                }
                                else if (DataReceived + ChunkSize > ReceiveDataSize)
                                {
                                    // Shrinks the next read so it never runs past the buffer end:
                                    // with 20000 bytes and a buffer size of 8192, two full reads
                                    // reach 16384, 16384 + 8192 exceeds 20000, so the last chunk
                                    // is 3616 and the step finishes at exactly 20000.
                                    ChunkSize = ReceiveDataSize - DataReceived;
                                }

                                break;
                            case DataProcessStep.ReadTrck:
                                // Same chunked scheme as the data step, filling ReceiveTrckBytes
                                // with TrckReceived as the offset.
                                if (ReceiveTrckSize <= 0)
                                {
                                    ChunkSize = 0;
                                    TrckReceived = 0;
                                    Next();
                                    break;
                                }

                                if (ChunkSize == 0)
                                {
                                    if (ReceiveTrckSize <= Client.ReceiveBufferSize)
                                    {
                                        ChunkSize = ReceiveTrckSize;
                                    }
                                    else
                                    {
                                        ChunkSize = Client.ReceiveBufferSize;
                                    }
                                }

                                ReadBytes = new byte[ChunkSize];
                                ReadSize = ns.Read(ReadBytes, 0, ChunkSize);

                                if (ReadSize <= 0)
                                {
                                    ClientClosed = true;
                                    break;
                                }

                                Buffer.BlockCopy(ReadBytes, 0, ReceiveTrckBytes, TrckReceived, ReadSize);
                                TrckReceived += ReadSize;

                                if (TrckReceived == ReceiveTrckSize)
                                {
                                    TrckReceived = 0;
                                    ChunkSize = 0;
                                    Next();
                                }
                                else if (TrckReceived + ChunkSize > ReceiveTrckSize)
                                {
                                    ChunkSize = ReceiveTrckSize - TrckReceived;
                                }

                                break;
                            case DataProcessStep.CmdProcess:
                                byte[] Result = CmdProcess();
                                int ResultSize = 0;

                                // A null result from CmdProcess still produces a reply, with size
                                // 0 and no body.
                                if (Result != null)
                                {
                                    ResultSize = Result.Length;
                                }

                                byte[] ResultSizeData = Encoding.ASCII.GetBytes(ResultSize.ToString());

                                // The size digits sit left-aligned in the 12-byte header and the
                                // remaining header bytes stay zero; a 345-byte result gives the
                                // text 345, nine zero bytes and the body, 357 bytes in total.
                                replyToClient = new byte[ResultSize + 12];

                                Buffer.BlockCopy(ResultSizeData, 0, replyToClient, 0, ResultSizeData.Length);

                                if (Result != null)
                                {
                                    Buffer.BlockCopy(Result, 0, replyToClient, 12, Result.Length);
                                }

                                ns.Write(replyToClient, 0, replyToClient.Length);

                                // After the reply, the next request on the same connection starts
                                // again from the first header.
                                Reset();
                                break;
                        }
                    }
                    catch (System.IO.IOException err)
                    {
                        // A socket failure wrapped in IOException ends the connection; other IO
                        // errors only drop the current request.
                        if (err.InnerException is SocketException)
                        {
                            Caches.log.Error("处理请求时发生IOException异常，其内联异常为SocketException，结束了本次连接。", err.InnerException);
                            // This break leaves the while loop, so the stream and client are
                            // closed below.
                            break;
                        }
                        else
                        {
                            Caches.log.Warn("处理请求时发生IOException异常，结束了当前处理任务，执行了复位操作。", err.InnerException);
                            Reset();
                        }
                    }
                    catch (SocketException err)
                    {
                        Caches.log.Error("处理请求时发生SocketException异常，结束了本次连接。", err);
                        break;
                    }
                    catch (Exception err)
                    {
                        // Any other exception, such as one raised inside CmdProcess's callers or a
                        // buffer copy, drops the current request but keeps the connection.
                        Caches.log.Warn("处理请求时发生未知异常，结束了当前处理任务，执行了复位操作。", err);
                        Reset();
                    }
                }

                // Reached on every loop exit: quit, peer close, socket error or a cleared
                // ContinueProcess.
                ns.Close();
                Client.Close();
            }
        }

        /// <summary>
        /// Executes Cmd with the buffers filled by the read steps. Keys are decoded with
        /// m_Encoding, items and tracking data are deserialized, and answers are encoded text (a
        /// count, 1 or 0, or a status such as 1,200,ok) or a serialized item. Any exception becomes
        /// the 0,500 reply, and a command without a case returns null.
        /// </summary>
        private byte[] CmdProcess()
        {
            string key = null;
            object result = null;
            CacheItem item = null;
            CacheTack trck = null;

            try
            {
                switch (Cmd)
                {
                    case CmdType.Count:
                        return m_Encoding.GetBytes(Caches.Count().ToString());
                    case CmdType.Contains:
                        // With no data sent ReceiveDataBytes is null, GetString throws
                        // ArgumentNullException, and the client gets the 500 reply.
                        key = m_Encoding.GetString(ReceiveDataBytes);

                        trck = null;

                        // Tracking is optional: without tracking bytes the cache call gets a null
                        // CacheTack.
                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, false));
                        }

                        if (Caches.Contains(key, trck))
                        {
                            return m_Encoding.GetBytes("1");
                        }
                        else
                        {
                            return m_Encoding.GetBytes("0");
                        }
                    case CmdType.Get:
                        key = m_Encoding.GetString(ReceiveDataBytes);
                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, false));
                        }

                        item = Caches.GetCacheItem(key, trck);

                        // A missing key returns null, which goes out as a reply with size 0 and no
                        // body.
                        if (item == null)
                            return null;

                        return Caltenix.Serialization.Serialize(item, XmlSerialize, false);
                    case CmdType.Get_C:
                        key = m_Encoding.GetString(ReceiveDataBytes);
                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            // The _C commands pass true as the last serialization argument for
                            // both tracking and item, the plain commands pass false, so client and
                            // server must use the matching variant for a request.
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, true));
                        }

                        item = Caches.GetCacheItem(key, trck);

                        if (item == null)
                            return null;

                        return Caltenix.Serialization.Serialize(item, XmlSerialize, true);
                    case CmdType.Add:
                        item = (CacheItem)(Caltenix.Serialization.Deserialize(ReceiveDataBytes, XmlSerialize, false));
                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, false));
                        }

                        result = Caches.Add(item, trck);

                        // Success means the object Caches.Add returns equals this item's value
                        // under EqualsValue, which compares bytes when the item holds its value
                        // serialized.
                        if (item.EqualsValue(result))
                        {
                            return m_Encoding.GetBytes("1,200,ok");
                        }
                        else
                        {
                            return m_Encoding.GetBytes("0,404,fail");
                        }
                    case CmdType.Add_C:
                        item = (CacheItem)(Caltenix.Serialization.Deserialize(ReceiveDataBytes, XmlSerialize, true));
                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, true));
                        }

                        result = Caches.Add(item, trck);

                        if (item.EqualsValue(result))
                        {
                            return m_Encoding.GetBytes("1,200,ok");
                        }
                        else
                        {
                            return m_Encoding.GetBytes("0,404,fail");
                        }
                    case CmdType.Set:
                        item = (CacheItem)(Caltenix.Serialization.Deserialize(ReceiveDataBytes, XmlSerialize, false));

                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, false));
                        }

                        // Set reports its own success flag, unlike Add, which is judged by
                        // comparing values.
                        if (Caches.Set(item, trck))
                        {
                            return m_Encoding.GetBytes("1,200,ok");
                        }
                        else
                        {
                            return m_Encoding.GetBytes("0,404,fail");
                        }
                    case CmdType.Set_C:
                        item = (CacheItem)(Caltenix.Serialization.Deserialize(ReceiveDataBytes, XmlSerialize, true));

                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, true));
                        }

                        if (Caches.Set(item, trck))
                        {
                            return m_Encoding.GetBytes("1,200,ok");
                        }
                        else
                        {
                            return m_Encoding.GetBytes("0,404,fail");
                        }
                    case CmdType.Remove:
                        key = m_Encoding.GetString(ReceiveDataBytes);

                        trck = null;

                        if (ReceiveTrckBytes != null)
                        {
                            trck = (CacheTack)(Caltenix.Serialization.Deserialize(ReceiveTrckBytes, XmlSerialize, false));
                        }

                        if (Caches.Remove(key, trck))
                        {
                            return m_Encoding.GetBytes("1,200,ok");
                        }
                        else
                        {
                            return m_Encoding.GetBytes("0,404,fail");
                        }
                    case CmdType.Flush:
                        Caches.Flush();
                        // Flush answers ok whenever it returns without throwing.
                        return m_Encoding.GetBytes("1,200,ok");
                    default:
                        // None and any command without a case fall through to the null return.
                        break;
                }
            }
            catch (Exception err)
            {
                Caches.log.Error("处理命令时候发生异常", err);
                return m_Encoding.GetBytes("0,500,server_eroror");
            }

            return null;
        }

        /// <summary>
        /// 读满size个字节（长度头或命令可能分几次到达），连接结束时返回已读到的字节数
        /// </summary>
        private static int ReadFull(NetworkStream ns, byte[] buffer, int size)
        {
            int read = 0;
            // Starting last at 1 lets the loop run; it stops when size bytes are in or a read
            // returns 0. Reading 5 then 7 bytes for size 12 returns 12; reading 5 then 0 returns
            // 5.
            int last = 1;
            while (read < size && last > 0)
            {
                last = ns.Read(buffer, read, size - read);
                read += last;
            }
            return read;
        }

        private void Next()
        {
            // Moves to the step whose value is one higher, so the processing order follows the
            // declared values of DataProcessStep.
            currentDPS++;
        }

        private void Reset()
        {
            // Only the step changes; sizes and buffers keep their old values until the header
            // steps overwrite them.
            currentDPS = DataProcessStep.ReadCmdSize;
        }

        private CmdStatus CheckCmd(string strCommand)
        {
            // Null or empty text returns None without touching Cmd.
            if (string.IsNullOrEmpty(strCommand))
            {
                return CmdStatus.None;
            }

            try
            {
                // Matching ignores case, so get and GET both give CmdType.Get; a name that is not
                // a member makes Enum.Parse throw, Cmd becomes None, and Error is returned.
                Cmd = (CmdType)Enum.Parse(typeof(CmdType), strCommand, true);
            }
            catch
            {
                Cmd = CmdType.None;
            }

            if (Cmd != CmdType.None)
            {
                return CmdStatus.Ok;
            }

            return CmdStatus.Error;
        }
    }
}
