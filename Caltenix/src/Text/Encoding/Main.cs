/*
 * Detects a file stream's text encoding from its byte-order mark without moving the read position.
 * It also decodes bytes while dropping trailing NUL padding.
 */
using System;
using System.IO;

namespace Caltenix.Text.Encoding
{
    /// <summary>
    /// 编码辅助类
    /// </summary>
    public class Main
    {
        /// <summary>
        /// 按文件头(BOM)判断文件流的编码，无BOM时返回defaultEncoding；流的位置保持不变
        /// </summary>
        public static System.Text.Encoding GetEncoding(FileStream stream, System.Text.Encoding defaultEncoding)
        {
            long position = stream.Position;
            byte[] head = new byte[4];
            stream.Seek(0, SeekOrigin.Begin);
            int length = stream.Read(head, 0, 4);
            // Restoring the saved position lets callers detect the encoding in the middle of
            // reading without losing their place.
            stream.Seek(position, SeekOrigin.Begin);

            // UTF-32 little-endian is tested before UTF-16 little-endian because both begin with
            // FF FE. The length checks stop a short file from matching on the zero bytes the
            // buffer starts with.
            if (length >= 4 && head[0] == 0xFF && head[1] == 0xFE && head[2] == 0 && head[3] == 0)
                return System.Text.Encoding.UTF32;
            if (length >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
                return System.Text.Encoding.UTF8;
            if (length >= 2 && head[0] == 0xFF && head[1] == 0xFE)
                return System.Text.Encoding.Unicode;
            if (length >= 2 && head[0] == 0xFE && head[1] == 0xFF)
                return System.Text.Encoding.BigEndianUnicode;
            return defaultEncoding;
        }

        /// <summary>
        /// 将字节按编码转换为字符串，去掉末尾补位的\0
        /// </summary>
        public static string ByteToString(byte[] bytes, System.Text.Encoding encoding)
        {
            return encoding.GetString(bytes).TrimEnd('\0');
        }
    }
}
