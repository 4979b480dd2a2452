/*
 * Looks up a domain's MX host names by sending one raw DNS query over UDP and parsing the reply by
 * hand. GetMXRecords picks the server, builds the query and waits for the reply with the matching
 * ID. It then walks the question and answer sections, using ReadName for every encoded name.
 * DnsServer and DnsPort are static, so one setting applies to every caller in the process.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Caltenix.Net.DnsQuery
{
    /// <summary>
    /// 通过DNS(UDP)查询域名的MX记录
    /// </summary>
    public class DnsMx
    {
        private static string _DnsServer = null;
        /// <summary>
        /// DNS服务器地址，为空时使用系统的DNS服务器(/etc/resolv.conf 或网卡设置)
        /// </summary>
        public static string DnsServer
        {
            get { return _DnsServer; }
            set { _DnsServer = value; }
        }

        private static int _DnsPort = 53;
        /// <summary>
        /// DNS服务器端口
        /// </summary>
        public static int DnsPort
        {
            get { return _DnsPort; }
            set { _DnsPort = value; }
        }

        /// <summary>
        /// 系统的DNS服务器
        /// </summary>
        private static System.Net.IPAddress GetSystemDnsServer()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (System.Net.IPAddress address in ni.GetIPProperties().DnsAddresses)
                {
                    // Only IPv4 DNS addresses are taken, in interface enumeration order.
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return address;
                }
            }
            throw new InvalidOperationException("No DNS server found.");
        }

        /// <summary>
        /// 获取域名的MX记录，按优先级排序(首个为最优)；没有MX记录时返回一个空字符串
        /// </summary>
        public static string[] GetMXRecords(string domain)
        {
            // A non-empty DnsServer must be a literal IP address, since IPAddress.Parse throws on
            // a host name.
            System.Net.IPAddress server = string.IsNullOrEmpty(DnsServer) ? GetSystemDnsServer() : System.Net.IPAddress.Parse(DnsServer);
            // Next(ushort.MaxValue) yields 0 to 65534, and the receive loop uses this ID to skip
            // unrelated datagrams.
            ushort id = (ushort)new System.Random().Next(ushort.MaxValue);

            // 请求：头部(ID, RD, QDCOUNT=1) + 问题(QNAME, QTYPE=MX(15), QCLASS=IN(1))
            List<byte> query = new List<byte>(new byte[] { (byte)(id >> 8), (byte)id, 1, 0, 0, 1, 0, 0, 0, 0, 0, 0 });
            // Each label is written as a length byte followed by its ASCII bytes, so "a.bc"
            // becomes 1,'a',2,'b','c', and the 0 added next ends the name.
            foreach (string label in domain.TrimEnd('.').Split('.'))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(label);
                query.Add((byte)bytes.Length);
                query.AddRange(bytes);
            }
            query.AddRange(new byte[] { 0, 0, 15, 0, 1 });

            byte[] response;
            using (UdpClient udp = new UdpClient(server.AddressFamily))
            {
                // After 5000 ms without a datagram, Receive throws a SocketException that leaves
                // this method.
                udp.Client.ReceiveTimeout = 5000;
                udp.Send(query.ToArray(), query.Count, new IPEndPoint(server, DnsPort));
                IPEndPoint remote = null;
                do
                {
                    response = udp.Receive(ref remote);
                } while (response.Length < 12 || response[0] != (byte)(id >> 8) || response[1] != (byte)id);
            }

            int rcode = response[3] & 0x0F;
            // RCODE 3 (no such name) normally carries no answers, so it leads to the single
            // empty-string result instead of an exception.
            if (rcode != 0 && rcode != 3)
                throw new InvalidOperationException("DNS query failed, RCODE " + rcode + ".");

            int qdCount = (response[4] << 8) | response[5];
            int anCount = (response[6] << 8) | response[7];
            int pos = 12;
            for (int i = 0; i < qdCount; i++)
            {
                ReadName(response, ref pos);
                pos += 4;
            }

            List<KeyValuePair<int, string>> records = new List<KeyValuePair<int, string>>();
            for (int i = 0; i < anCount; i++)
            {
                ReadName(response, ref pos);
                int type = (response[pos] << 8) | response[pos + 1];
                // The owner name is followed by TYPE(2), CLASS(2), TTL(4) and RDLENGTH(2), so
                // RDLENGTH sits at pos+8 and the fixed part is 10 bytes.
                int length = (response[pos + 8] << 8) | response[pos + 9];
                pos += 10;
                if (type == 15)
                {
                    // MX data is a 2-byte preference followed by the exchange name. A separate
                    // cursor lets pos advance by RDLENGTH whether or not the name was compressed.
                    int p = pos + 2;
                    records.Add(new KeyValuePair<int, string>((response[pos] << 8) | response[pos + 1], ReadName(response, ref p)));
                }
                pos += length;
            }
            if (records.Count == 0)
                return new string[] { string.Empty };

            // A lower preference is better, so ascending order puts the best exchange first.
            // List.Sort is not stable, so equal preferences may come out in any order.
            records.Sort(delegate(KeyValuePair<int, string> a, KeyValuePair<int, string> b) { return a.Key.CompareTo(b.Key); });
            string[] result = new string[records.Count];
            for (int i = 0; i < records.Count; i++)
                result[i] = records[i].Value;
            return result;
        }

        /// <summary>
        /// 读取(可能压缩的)域名，pos移到域名之后
        /// </summary>
        private static string ReadName(byte[] data, ref int pos)
        {
            StringBuilder name = new StringBuilder();
            int p = pos;
            bool jumped = false;
            while (data[p] != 0)
            {
                // When the top two bits are set, the byte starts a compression pointer whose low
                // 14 bits are an offset from the message start; for example, 0xC0 0x0C points to
                // offset 12.
                if ((data[p] & 0xC0) == 0xC0)
                {
                    // Only the first pointer decides where the caller resumes, two bytes past it;
                    // later jumps move only p.
                    if (!jumped)
                        pos = p + 2;
                    jumped = true;
                    p = ((data[p] & 0x3F) << 8) | data[p + 1];
                    continue;
                }
                if (name.Length > 0)
                    name.Append('.');
                name.Append(Encoding.ASCII.GetString(data, p + 1, data[p]));
                p += data[p] + 1;
            }
            if (!jumped)
                pos = p + 1;
            return name.ToString();
        }
    }
}
