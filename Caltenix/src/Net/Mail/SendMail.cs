/*
 * Delivers one message straight to the recipient domain's mail exchanger over plain SMTP. Send
 * takes the domain from Recipient (or from ServerName), looks up MX records through DnsMx and
 * connects a TcpSocket to the first record. It then walks HELO, MAIL FROM, RCPT TO and DATA,
 * checking each reply's three-digit code before the next step. The message is built as one string
 * of headers plus base64-encoded MIME parts, ended by the dot line, and QUIT closes the session.
 * Each step appends to Log, and on any failure Send returns false with the reply or exception text
 * in ErrorMessage.
 */
using System;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using Caltenix.Text.Encoding;
using Caltenix.Net.DnsQuery;

namespace Caltenix.Net.Mail
{
    /// <summary>
    /// 邮件发送。
    /// </summary>
    public class SendMail
    {
        /// <summary>
        /// Backing field for Log. Send clears it first and then appends every command and reply, so
        /// it reflects only the latest call.
        /// </summary>
        public string _Log;
        /// <summary>
        /// 日志
        /// </summary>
        public string Log
        {
            get { return _Log; }
        }

        /// <summary>
        /// Used as the HELO argument and in the Received and Message-ID headers. Line breaks are
        /// stripped before use.
        /// </summary>
        public string _HostName;
        /// <summary>
        /// 主机名
        /// </summary>
        public string HostName
        {
            get { return _HostName; }
            set { _HostName = value; }
        }

        /// <summary>
        /// Appears in the X-Originating-IP header that Send writes.
        /// </summary>
        public string _HostIPAddress;
        /// <summary>
        /// 主机IP
        /// </summary>
        public string HostIPAddress
        {
            get { return _HostIPAddress; }
            set { _HostIPAddress = value; }
        }

        public string _HostMXAddress;
        /// <summary>
        /// 主机MX地址
        /// </summary>
        public string HostMXAddress
        {
            get { return _HostMXAddress; }
            set { _HostMXAddress = value; }
        }

        /// <summary>
        /// Written as the id value of the Received header that Send adds.
        /// </summary>
        public string _Mark;
        /// <summary>
        /// 邮件发送时间
        /// </summary>
        public string Mark
        {
            get { return _Mark; }
            set { _Mark = value; }
        }




        /// <summary>
        /// Send sets this on each failure path but never clears it on success, so it is meaningful
        /// only after Send returns false.
        /// </summary>
        private string _ErrorMessage = string.Empty;
        /// <summary>
        /// 错误的提示信息
        /// </summary>
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }
        private bool _AutoGetServerName = true;
        /// <summary>
        /// 自动根据邮件地址获取主机名
        /// </summary>
        public bool AutoGetServerName
        {
            get
            {
                return _AutoGetServerName;
            }
            set
            {
                if (value != _AutoGetServerName) _AutoGetServerName = value;
            }
        }
        /// <summary>
        /// Domain whose MX records are looked up. Send stops with an error when it is empty.
        /// </summary>
        private string _ServerName = string.Empty;
        /// <summary>
        /// 邮件服务器主机名，如果AutoGetServerName为真值时无需设置此属性。
        /// </summary>
        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                _ServerName = value;
            }
        }

        /// <summary>
        /// Send overwrites this with the first MX record on every call, so a value set by the
        /// caller is not kept.
        /// </summary>
        private string _MxAddress = string.Empty;
        /// <summary>
        /// 邮件收件服务器地址
        /// </summary>
        public string MxAddress
        {
            get { return _MxAddress; }
            set { _MxAddress = value; }
        }
        /// <summary>
        /// Port used for the SMTP connection, 25 unless changed.
        /// </summary>
        private int _ServerPort = 25;
        /// <summary>
        /// 邮件服务端口
        /// </summary>
        public int ServerPort
        {
            get
            {
                return _ServerPort;
            }
            set
            {
                _ServerPort = value;
            }
        }
        /// <summary>
        /// Goes into MAIL FROM and the From header. It also serves as the display name when
        /// FromName is empty.
        /// </summary>
        private string _FromMail = "";
        /// <summary>
        /// 发件人邮件地址
        /// </summary>
        public string FromMail
        {
            get
            {
                return _FromMail;
            }
            set
            {
                if (value != _FromMail) _FromMail = value;
            }
        }
        string fromName = "";
        /// <summary>
        /// 发件人姓名
        /// </summary>
        public string FromName
        {
            get
            {
                return fromName;
            }
            set
            {
                if (value != fromName) fromName = value;
            }
        }
        /// <summary>
        /// Single recipient address. It drives the domain lookup, RCPT TO and the To header.
        /// </summary>
        private string _Recipient = "";
        /// <summary>
        /// 收件人
        /// </summary>
        public string Recipient
        {
            get
            {
                return _Recipient;
            }
            set
            {
                if (value != _Recipient) _Recipient = value;
            }
        }
        private string _RecipientName = "";
        /// <summary>
        /// 收件人姓名
        /// </summary>
        public string RecipientName
        {
            get
            {
                return _RecipientName;
            }
            set
            {
                if (value != _RecipientName) _RecipientName = value;
            }
        }
        private string _ReplyMail = "";
        /// <summary>
        /// 邮件回复地址
        /// </summary>
        public string ReplyMail
        {
            get
            {
                return _ReplyMail;
            }
            set
            {
                if (value != _ReplyMail) _ReplyMail = value;
            }
        }
        private string subject = "";
        /// <summary>
        /// 邮件标题
        /// </summary>
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                if (value != subject) subject = value;
            }
        }
        private string body = "";
        /// <summary>
        /// 邮件正文
        /// </summary>
        public string Body
        {
            get
            {
                return body;
            }
            set
            {
                if (value != body) body = value;
            }
        }
        /// <summary>
        /// Sent as the text/plain part only when IsHtml is true. Otherwise Body itself becomes the
        /// plain part and this value is not sent.
        /// </summary>
        private string _BodySwap = "";
        /// <summary>
        /// 邮件的替代纯文本格式
        /// </summary>
        public string BodySwap
        {
            get
            {
                return _BodySwap;
            }
            set
            {
                if (value != _BodySwap) _BodySwap = value;
            }
        }
        /// <summary>
        /// Chooses between a plain/HTML pair of parts and a single plain part in Send.
        /// </summary>
        private bool isHtml = false;
        /// <summary>
        /// 是否是Html格式的邮件。
        /// </summary>
        public bool IsHtml
        {
            get
            {
                return isHtml;
            }
            set
            {
                if (value != isHtml) isHtml = value;
            }
        }

        /// <summary>
        /// 设置邮件编码格式
        /// </summary>
        private string languageEncoding = "GB2312";
        /// <summary>
        /// 邮件内容编码类型
        /// </summary>
        public string LanguageEncoding
        {
            // Send passes this name to Encoding.GetEncoding, where an unknown name throws and is
            // reported by Send's outer catch. It is also used for Base64.Encode and, lowercased,
            // as the charset label of each text part.
            get
            {
                return languageEncoding;
            }
            set
            {
                if (value != languageEncoding) languageEncoding = value;
            }
        }

        private string _MailEncoding = "8bit";
        /// <summary>
        /// 邮件传输编码
        /// </summary>
        public string MailEncoding
        {
            get { return _MailEncoding; }
            set { _MailEncoding = value; }
        }

        /// <summary>
        /// Written to both the X-Priority and X-Importance headers. It can only be changed through
        /// the setter below.
        /// </summary>
        private string priority = "Normal";
        /// <summary>
        /// 邮件优先级，可为以下属性值<br>
        /// Normal、Low、High、1(High)、3(Normal)、5(Low)
        /// </summary>
        public string Priority
        {
            // Maps case-insensitively to High, Normal or Low: "HIGH" or "1" give High, "5" gives
            // Low, and anything unrecognised such as "2" gives Normal. A null value throws, since
            // ToLower is called on it.
            set
            {
                switch (value.ToLower())
                {
                    case "high":
                        priority = "High";
                        break;
                    case "1":
                        priority = "High";
                        break;
                    case "normal":
                        priority = "Normal";
                        break;
                    case "3":
                        priority = "Normal";
                        break;
                    case "low":
                        priority = "Low";
                        break;
                    case "5":
                        priority = "Low";
                        break;
                    default:
                        priority = "Normal";
                        break;
                }
            }
        }

        /// <summary>
        /// Holds file paths. Send enumerates the items as strings, reads each file whole and
        /// base64-encodes it, and a non-empty list switches the top-level type to multipart/mixed.
        /// </summary>
        private System.Collections.IList _Attachments = new System.Collections.ArrayList();
        /// <summary>
        /// 附件
        /// </summary>
        public System.Collections.IList Attachments
        {
            get
            {
                return _Attachments;
            }
        }

        /// <summary>
        /// Replaced by a new GUID at the start of every Send.
        /// </summary>
        private string _MessageID = string.Empty;
        /// <summary>
        /// 消息编号
        /// </summary>
        public string MessageID
        {
            get { return _MessageID; }
            set { _MessageID = value; }
        }


        /// <summary>
        /// Writes the string in the platform default encoding when the stream is writable, and
        /// otherwise returns without writing. An IOException is rethrown as the SocketException it
        /// wraps.
        /// </summary>
        private void SendCommand(NetworkStream netStream, string sendString)
        {
            if (!netStream.CanWrite)
                return;
            byte[] sendBytes = System.Text.Encoding.Default.GetBytes(sendString);
            try
            {
                netStream.Write(sendBytes, 0, sendBytes.Length);
            }
            catch (IOException ex)
            {
                SocketException socketEx = ex.InnerException as SocketException;
                throw socketEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Decodes what a single Read returns, at most 1460 bytes, with the default encoding. It
        /// returns null when the stream is unreadable or the peer has closed (zero bytes read).
        /// </summary>
        private string RecvResponse(NetworkStream netStream)
        {
            if (!netStream.CanRead)
                return null;
            byte[] receiveBytes = new byte[1460];
            string recvString = "";
            try
            {
                int recvLength = netStream.Read(receiveBytes, 0, 1460);
                if (recvLength == 0)
                    return null;
                recvString = System.Text.Encoding.Default.GetString(receiveBytes, 0, recvLength);
            }
            catch (IOException ex)
            {
                SocketException socketEx = ex.InnerException as SocketException;
                throw socketEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return recvString;
        }

        /// <summary>
        /// Removes every CR and LF, so a value stays on the one command or header line it is placed
        /// in, e.g. "a\r\nb" becomes "ab". Null is returned unchanged.
        /// </summary>
        private static string StripLineBreaks(string value)
        {
            if (value == null) return value;
            return value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// Yields the SMTP reply code, e.g. "250 OK\n" gives "250". Input shorter than three
        /// characters, including an empty string, is returned whole, so the code comparisons in
        /// Send do not match it.
        /// </summary>
        private string GetCommandHead(string ReceiveData)
        {
            if (ReceiveData.Length < 3)
            {
                return ReceiveData;
            }
            else
            {
                return ReceiveData.Substring(0, 3);
            }
        }
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <returns></returns>
        public bool Send()
        {
            // Catches failures before the SMTP exchange, such as the domain or MX lookup, the
            // encoding lookup or socket creation. The inner try covers the session itself.
            try
            {
                // The log is reset here, so entries from an earlier Send are lost.
                this._Log = string.Empty;
                //创建邮件ID
                MessageID = System.Guid.NewGuid().ToString();
                this._Log += "Create MessageID:" + MessageID + "\r\n";
                if (AutoGetServerName)
                {
                    //获取主机名
                    ServerName = Recipient.Substring(Recipient.IndexOf("@") + 1);
                }
                // Empty when AutoGetServerName is false and nothing was assigned, or when
                // Recipient ends with '@'.
                if (ServerName == string.Empty)
                {
                    ErrorMessage = "发送失败，主机地址有误，错误的主机名称为：<" + ServerName + ">";
                    return false;
                }
                this._Log += "GetServerNameByMailAddress:" + ServerName + "\r\n";
                // Indexing [0] needs at least one record; an empty array throws
                // IndexOutOfRangeException, which the outer catch reports.
                string[] mxs = DnsMx.GetMXRecords(ServerName);
                MxAddress = mxs[0];
                // Only the first record is tried, with no fallback to the others.
                if (MxAddress == string.Empty)
                {
                    ErrorMessage = "发送失败，MX地址获取失败，错误的MX地址为：<" + MxAddress + ">";
                    return false;
                }
                this._Log += "GetMxAddress:" + MxAddress + "\r\n";

                Caltenix.Net.Sockets.TcpSocket smtpSocket = new Caltenix.Net.Sockets.TcpSocket();
                // The named encoding replaces the socket's default, so commands and the message
                // text are sent in it.
                if (Encoding.GetEncoding(LanguageEncoding) != null)
                {
                    smtpSocket.Encoding = Encoding.GetEncoding(LanguageEncoding);
                }
                this._Log += "GetEncoding:" + smtpSocket.Encoding.EncodingName + "\r\n";
                // SendData writes in 128-byte pieces, each waited on for at most SendTimeout.
                // Connect and every reply wait up to 10 seconds each.
                smtpSocket.ReceiveBufferSize = 128;
                smtpSocket.SendBufferSize = 128;
                smtpSocket.ReceiveTimeout = 10000;
                smtpSocket.SendTimeout = 10000;
                try
                {

                    string cmdSendData;
                    string result;
                    // Built once and reused in the Received and Date headers. Day and month names
                    // come from the invariant culture, followed by the local long time string and
                    // a fixed " PST" suffix.
                    string time = DateTime.Now.ToString("ddd, MMM dd yyyy ", System.Globalization.DateTimeFormatInfo.InvariantInfo) + DateTime.Now.ToLongTimeString() + " PST";
                    this._Log += "Connect Server:" + MxAddress + ":" + ServerPort + "\r\n";
                    // An IP literal is connected to directly, while a host name goes through
                    // TcpSocket's own resolution.
                    if (IPAddress.IsValidIP(MxAddress))
                    {
                        result = smtpSocket.Connect(System.Net.IPAddress.Parse(MxAddress), ServerPort);
                    }
                    else
                    {
                        result = smtpSocket.Connect(MxAddress, ServerPort);
                    }
                    this._Log += result + "\r\n";
                    string resultHead = GetCommandHead(result);
                    // The greeting is accepted with 220, 250 or 251. Any other code ends the send
                    // before HELO.
                    if (resultHead != "220" && resultHead != "250" && resultHead != "251")
                    {
                        ErrorMessage = "连接MX主机时发生错误，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }
                    // HELO must be answered with 250.
                    cmdSendData = string.Format("HELO {0}\r\n", StripLineBreaks(HostName));
                    this._Log += "SendCommand:" + cmdSendData;
                    result = smtpSocket.SendCommand(cmdSendData);
                    this._Log += result + "\r\n";
                    resultHead = GetCommandHead(result);
                    if (resultHead != "250")
                    {
                        ErrorMessage = "发送HELO指令时出错，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }
                    // The sender must be accepted with 250.
                    cmdSendData = string.Format("MAIL FROM: <{0}>\r\n", StripLineBreaks(FromMail));
                    this._Log += "SendCommand:" + cmdSendData;
                    result = smtpSocket.SendCommand(cmdSendData);
                    this._Log += result + "\r\n";
                    resultHead = GetCommandHead(result);
                    if (resultHead != "250")
                    {
                        ErrorMessage = "发送MAIL FROM指令时出错，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }
                    // The recipient must be accepted with 250. A 251 reply is treated as failure
                    // here.
                    cmdSendData = string.Format("RCPT TO: <{0}>\r\n", StripLineBreaks(Recipient));
                    this._Log += "SendCommand:" + cmdSendData;
                    result = smtpSocket.SendCommand(cmdSendData);
                    this._Log += result + "\r\n";
                    resultHead = GetCommandHead(result);
                    if (resultHead != "250")
                    {
                        ErrorMessage = "发送RCPT TO指令时出错，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }
                    // DATA must be answered with 354 before any message text is sent.
                    cmdSendData = "Data\r\n";
                    this._Log += "SendCommand:" + cmdSendData;
                    result = smtpSocket.SendCommand(cmdSendData);
                    this._Log += result + "\r\n";
                    resultHead = GetCommandHead(result);
                    if (resultHead != "354")
                    {
                        ErrorMessage = "发送Data指令时出错，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }

                    //Emil协议数据
                    cmdSendData = string.Empty;

                    // Reply-To is added only when ReplyMail is non-empty.
                    if (ReplyMail != string.Empty)
                    {
                        cmdSendData = cmdSendData + "Reply-To: <" + StripLineBreaks(ReplyMail) + ">\r\n";
                    }

                    //添加邮件经过路径数据
                    cmdSendData += string.Format("Received: from webserver by {0}(Coremail) with ESMTP id {2} for <{3}>; {4}\r\n", StripLineBreaks(HostName), StripLineBreaks(HostIPAddress), StripLineBreaks(Mark), StripLineBreaks(Recipient), time);
                    cmdSendData += "X-Originating-IP: [" + StripLineBreaks(HostIPAddress) + "]\r\n";
                    if (FromName != string.Empty)
                    {
                        cmdSendData = cmdSendData + "From: " + StripLineBreaks(FromName) + " <" + StripLineBreaks(FromMail) + ">\r\n";
                    }
                    else
                    {
                        cmdSendData = cmdSendData + "From: \"" + StripLineBreaks(FromMail) + "\" <" + StripLineBreaks(FromMail) + ">\r\n";
                    }

                    // Same rule as From: an empty RecipientName makes the quoted address the
                    // display name.
                    if (RecipientName != string.Empty)
                    {
                        cmdSendData = cmdSendData + "To: " + StripLineBreaks(RecipientName) + " <" + StripLineBreaks(Recipient) + ">\r\n";
                    }
                    else
                    {
                        cmdSendData = cmdSendData + "To: \"" + StripLineBreaks(Recipient) + "\" <" + StripLineBreaks(Recipient) + ">\r\n";
                    }

                    cmdSendData = cmdSendData + "Subject: " + StripLineBreaks(Subject) + "\r\n";

                    cmdSendData = cmdSendData + "Date: " + time + "\r\n";

                    // Message-ID is the new GUID joined to HostName with '@', e.g. "<guid>@host".
                    cmdSendData = cmdSendData + "Message-ID: " + StripLineBreaks(MessageID) + "@" + StripLineBreaks(HostName) + "\r\n";
                    cmdSendData += "MIME-Version:1.0\r\n";
                    // Attachments need multipart/mixed; without them the parts are alternatives of
                    // one body.
                    if (Attachments.Count > 0)
                    {
                        cmdSendData += "Content-type:multipart/mixed;";
                    }
                    else
                    {
                        cmdSendData += "Content-type:multipart/alternative;";
                    }

                    // The boundary is a fixed string. Each part opens with it prefixed by two
                    // dashes and the last line adds two dashes after it, so changing it means
                    // changing every occurrence below.
                    cmdSendData += "\r\n\tBoundary=\"----=_NextPart_000_0043_01C5FF37.803A8490\"\r\n";

                    cmdSendData += "X-mailer: Caltenix.SendMail\r\n";

                    cmdSendData += "";
                    cmdSendData = cmdSendData + "X-Priority:" + priority + "\r\n";
                    cmdSendData = cmdSendData + "X-Importance:" + priority + "\r\n";
                    // This empty line ends the headers; everything after it is the body.
                    cmdSendData += "\r\n";
                    //邮件内容

                    if (IsHtml)
                    {
                        // HTML mail sends BodySwap as text/plain, then Body as text/html, both
                        // base64 in the LanguageEncoding charset.
                        cmdSendData += "This is a multi-part message in MIME format.\r\n\r\n";
                        cmdSendData += "------=_NextPart_000_0043_01C5FF37.803A8490\r\n";
                        cmdSendData += "Content-Type: text/plain;\r\n";
                        cmdSendData = cmdSendData + "\tcharset=\"" + LanguageEncoding.ToLower() + "\"\r\n";
                        cmdSendData += "Content-Transfer-Encoding: base64\r\n\r\n\r\n";
                        cmdSendData = cmdSendData + Base64.Encode(BodySwap, LanguageEncoding) + "\r\n";

                        cmdSendData += "------=_NextPart_000_0043_01C5FF37.803A8490\r\n";
                        cmdSendData += "Content-Type: text/html;\r\n";
                        cmdSendData = cmdSendData + "\tcharset=\"" + LanguageEncoding.ToLower() + "\"\r\n";
                        cmdSendData += "Content-Transfer-Encoding: base64\r\n\r\n\r\n";
                        cmdSendData = cmdSendData + Base64.Encode(Body, LanguageEncoding) + "\r\n";
                    }
                    else
                    {
                        // Plain mail has a single text/plain part holding Body, with no preamble
                        // line.
                        cmdSendData += "------=_NextPart_000_0043_01C5FF37.803A8490\r\n";
                        cmdSendData += "Content-Type: text/plain;\r\n";
                        cmdSendData = cmdSendData + "\tcharset=\"" + LanguageEncoding.ToLower() + "\"\r\n";
                        cmdSendData += "Content-Transfer-Encoding: base64\r\n\r\n\r\n";
                        cmdSendData = cmdSendData + Base64.Encode(Body, LanguageEncoding) + "\r\n";
                    }

                    // Each file is read fully into memory, and a missing or unreadable file throws
                    // into the inner catch. Only the file name, not its directory, goes into the
                    // name and filename parameters. InsertLineBreaks wraps the base64 text at 76
                    // characters.
                    foreach (string attachment in Attachments)
                    {
                        cmdSendData += "------=_NextPart_000_0043_01C5FF37.803A8490\r\n";
                        cmdSendData = cmdSendData + "Content-Type: application/octet-stream;\r\n\tname=\"" + StripLineBreaks(Path.GetFileName(attachment)) + "\"\r\n";
                        cmdSendData += "Content-Transfer-Encoding: base64\r\n";
                        cmdSendData = cmdSendData + "Content-Disposition: attachment;\r\n\tfilename=\"" + StripLineBreaks(Path.GetFileName(attachment)) + "\"\r\n\r\n";
                        cmdSendData = cmdSendData + System.Convert.ToBase64String(File.ReadAllBytes(attachment), Base64FormattingOptions.InsertLineBreaks) + "\r\n";
                    }

                    // The closing boundary ends the multipart body.
                    cmdSendData += "------=_NextPart_000_0043_01C5FF37.803A8490--\r\n";

                    // A dot alone on a line ends the DATA phase. The base64 alphabet has no '.',
                    // so encoded lines cannot look like this marker.
                    cmdSendData += "\r\n" + "." + "\r\n";

                    // The whole message goes out in one SendCommand, so send and reply waits are
                    // raised to 60 seconds for it. They are restored to 10 seconds before QUIT.
                    smtpSocket.ReceiveTimeout = 60000;
                    smtpSocket.SendTimeout = 60000;
                    this._Log += "SendMailData:" + cmdSendData;
                    result = smtpSocket.SendCommand(cmdSendData);
                    this._Log += result + "\r\n";
                    resultHead = GetCommandHead(result);
                    smtpSocket.ReceiveTimeout = 10000;
                    smtpSocket.SendTimeout = 10000;
                    if (resultHead != "250")
                    {
                        ErrorMessage = "发送邮件主体数据时出错，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }
                    // QUIT is accepted with 221 or 250. Only after this does Send return true.
                    cmdSendData = "Quit\r\n";
                    this._Log += "SendCommand:" + cmdSendData;
                    result = smtpSocket.SendCommand(cmdSendData);
                    this._Log += result + "\r\n";
                    resultHead = GetCommandHead(result);
                    if (resultHead != "221" && resultHead != "250")
                    {
                        ErrorMessage = "发送Quit指令时出错，MX主机返回的信息为：<" + result + ">";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions inside the session are written to Log as well as to ErrorMessage.
                    this._Log += "Error:" + ex.ToString() + "\r\n";
                    ErrorMessage = "邮件发送任务出现异常错误，错误信息为：<" + ex.ToString() + ">";
                    return false;
                }
                // Closes the socket once QUIT has been acknowledged.
                smtpSocket.Close();
            }
            catch (Exception ex)
            {
                // Failures before the session, such as lookups or encoding, land here.
                ErrorMessage = "连接主机失败：" + ex.ToString();
                return false;
            }

            return true;
        }
    }

}
