/*
 * Maps the section that configures the network cache server: listener thread count, IP address and
 * port, an XML serialization flag, and an encoding name that is resolved to an Encoding on each
 * read.
 */
namespace HeyCacher.TcpServer {
    using System;
    using System.Configuration;
    using System.Text;

    public class TcpCacheServerSectionHandler : ConfigurationSection {
       [ConfigurationProperty("ListenerThreadNum")]
        public int ListenerThreadNum {
            get { return (int)base["ListenerThreadNum"]; }
            set { base["ListenerThreadNum"] = value; }
        }

        [ConfigurationProperty("ListenerIPAddress")]
        public string ListenerIPAddress {
            get { return (string)base["ListenerIPAddress"]; }
            set { base["ListenerIPAddress"] = value; }
        }

        [ConfigurationProperty("ListenerPortNum")]
        public int ListenerPortNum {
            get { return (int)base["ListenerPortNum"]; }
            set { base["ListenerPortNum"] = value; }
        }

        [ConfigurationProperty("XmlSerialize")]
        public bool XmlSerialize {
            get { return (bool)base["XmlSerialize"]; }
            set { base["XmlSerialize"] = value; }
        }

        [ConfigurationProperty("Encoding")]
        public String EncodingName {
            get { return (string)base["Encoding"]; }
            set { base["Encoding"] = value; }
        }

        public Encoding Encoding {
            get { 
                // Unlike the provider section, this has no fallback: a missing or unknown name
                // lets the exception from Encoding.GetEncoding reach the caller.
                return Encoding.GetEncoding(EncodingName);
                
            }
        }
    }
}
