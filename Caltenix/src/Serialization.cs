/*
 * Converts objects to bytes or strings and back using BinaryFormatter, or SoapFormatter when Xml
 * is true, optionally GZip-compressing the bytes. The string overloads wrap the byte overloads and
 * convert between bytes and text with the given encoding. A value only round-trips when
 * Deserialize gets the same Xml and compression flags as Serialize, and for strings the same
 * encoding.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.IO.Compression;

namespace Caltenix
{
    /// <summary>
    /// Serialization 序列化类
    /// </summary>
    public class Serialization
    {
        /// <summary>
        /// 序列化为字符串
        /// </summary>
        /// <param name="obj">要序列化的目标对象</param>
        /// <param name="encoding">字符串的编码</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        public static string Serialize(object obj, System.Text.Encoding encoding, bool Xml)
        {
            return Serialize(obj, encoding, Xml, false);
        }

        /// <summary>
        /// 序列化为字符串
        /// </summary>
        /// <param name="obj">要序列化的目标对象</param>
        /// <param name="encoding">字符串的编码</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        /// <param name="Compress">是否需要压缩</param>
        public static string Serialize(object obj, System.Text.Encoding encoding, bool Xml, bool Compress)
        {
            // Only the code page of encoding is used; a fresh instance with exception fallbacks
            // replaces whatever fallbacks the passed object had.
            byte[] serialObject = Serialize(obj, Xml, Compress);
            //字节无法按该编码转为字符时抛出异常，而不是替换为无法反序列化的字符
            return System.Text.Encoding.GetEncoding(encoding.CodePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetString(serialObject);
        }

        /// <summary>
        /// 序列化为二进制
        /// </summary>
        /// <param name="obj">要序列化的目标对象</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        public static byte[] Serialize(object obj, bool Xml)
        {
            return Serialize(obj, Xml, false);
        }

        /// <summary>
        /// 序列化为二进制
        /// </summary>
        /// <param name="obj">要序列化的目标对象</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        /// <param name="Compress">是否需要压缩</param>
        public static byte[] Serialize(object obj, bool Xml, bool Compress)
        {
            MemoryStream memoryStream;
            byte[] serializedObject = null;
            IFormatter formatter = null;
            // The formatter chosen here must match the one Deserialize picks from its Xml flag,
            // since SOAP and binary streams are not interchangeable.
            if (Xml)
            {
                formatter = new SoapFormatter();
            }
            else
            {
                formatter = new BinaryFormatter();
            }

            memoryStream = new MemoryStream();
            // The type of obj must be marked serializable for either formatter to accept it.
            formatter.Serialize(memoryStream, obj);
            serializedObject = memoryStream.ToArray();
            memoryStream.Close();
            memoryStream.Dispose();

            if (Compress)
            {
                memoryStream = new MemoryStream();
                GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress);
                gzipStream.Write(serializedObject, 0, serializedObject.Length);
                // The GZip stream is closed before ToArray so its final compressed block and
                // footer reach memoryStream; ToArray still works on a closed MemoryStream.
                gzipStream.Close();
                gzipStream.Dispose();
                serializedObject = memoryStream.ToArray();
                memoryStream.Close();
                memoryStream.Dispose();
            }//End

            return serializedObject;
        }

        /// <summary>
        /// 反序列化实体对象
        /// </summary>
        /// <param name="String">要反序列化的目标对象</param>
        /// <param name="encoding">字符串的编码</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        public static object Deserialize(string String, System.Text.Encoding encoding, bool Xml)
        {
            return Deserialize(String, encoding, Xml, false);
        }

        /// <summary>
        /// 反序列化实体对象
        /// </summary>
        /// <param name="String">要反序列化的目标对象</param>
        /// <param name="encoding">字符串的编码</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        /// <param name="Decompress">是否需要解压缩</param>
        public static object Deserialize(string String, System.Text.Encoding encoding, bool Xml, bool Decompress)
        {
            // The string must be turned back into bytes with the same encoding Serialize used, or
            // the bytes will not match what was serialized.
            byte[] byteArray = encoding.GetBytes(String);
            return Deserialize(byteArray, Xml, Decompress);
        }

        /// <summary>
        /// 反序列化实体对象
        /// </summary>
        /// <param name="Byte">要反序列化的目标对象</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        public static object Deserialize(byte[] Byte, bool Xml)
        {
            return Deserialize(Byte, Xml, false);
        }

        /// <summary>
        /// 反序列化实体对象
        /// </summary>
        /// <param name="Byte">要反序列化的目标对象</param>
        /// <param name="Xml">是否序列化为 Xml 字符串</param>
        /// <param name="Decompress">是否需要解压缩</param>
        public static object Deserialize(byte[] Byte, bool Xml, bool Decompress)
        {
            MemoryStream memoryStream;

            if (Decompress)
            {
                // Decompression copies up to 4096 bytes at a time into a new stream until Read
                // returns 0, which marks the end of the GZip data.
                byte[] data = new byte[4096];
                GZipStream gzipStream = new GZipStream(new MemoryStream(Byte), CompressionMode.Decompress);
                memoryStream = new MemoryStream();
                int len;
                while ((len = gzipStream.Read(data, 0, data.Length)) != 0)
                {
                    memoryStream.Write(data, 0, len);
                }
                gzipStream.Close();
                gzipStream.Dispose();
            }
            else
            {
                memoryStream = new MemoryStream(Byte);
            }

            // Rewinding is needed after the decompression writes, which leave the position at the
            // end; the uncompressed branch already starts at 0.
            memoryStream.Position = 0;

            IFormatter formatter = null;
            if (Xml)
            {
                formatter = new SoapFormatter();
            }
            else
            {
                formatter = new BinaryFormatter();
            }

            // The result is typed as object, so callers cast it to the type that was serialized.
            object result = formatter.Deserialize(memoryStream);
            memoryStream.Close();
            memoryStream.Dispose();
            return result;
        }//End
    }//End class
}//End namespace
