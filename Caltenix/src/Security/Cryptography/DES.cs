/*
 * Encrypts strings with TripleDES into uppercase hex text and decrypts them back. DesEncode
 * prepends a fixed marker, encodes as UTF-16, encrypts and hex-formats each byte. DesDecode parses
 * the hex, decrypts, and rejects results lacking the marker. Key and IV each fall back to built-in
 * arrays when null, so both sides must pass the same pair.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Caltenix.Security.Cryptography
{
    /// <summary>
    /// 3DES 加密
    /// <para>用途：用于动态生成Cookie，防止非法用户冒名访问受限资源</para>
    /// </summary>
	public class DES
	{
        /// <remarks>
        /// <para>默认加密方式</para>
        /// <para>加密流程：DesEncode -> using DES -> FlushFinalBlock -> Return ToArray Source -> 转为加密字符</para>
        /// <para>解密流程：DesDecode -> 转换16进制加密字符转为Byte数组，转为字符</para>
        /// </remarks>
        public static string DesEncode(string Source)
        {
            return DesEncode(Source, null, null);
        }

		/// <remarks>
		/// <para>加密流程：DesEncode -> using DES -> FlushFinalBlock -> Return ToArray Source -> 转为加密字符</para>
		/// </remarks>
		public static string DesEncode(string Source, byte[] RegKey, byte[] RegIV)
		{
			// The marker must match the one in DesDecode exactly, since decryption checks for it
			// and strips it.
			string randStr="#$%!#^!#$^!@#%@#4234!@%!#45";
			Source=randStr+Source;
			byte[] bytIn = System.Text.Encoding.Unicode.GetBytes(Source);

			using (MemoryStream ms = new MemoryStream())
			{
				byte[] rgbKey = new Byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10};
				if(RegKey!=null)
				{
					rgbKey = RegKey;
				}

				byte[] rgbIV = new Byte[]{0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x1b, 0x1c, 0x1d, 0x1e, 0x1f, 0x20};
				if(RegIV!=null)
				{
					rgbIV = RegIV;
				}

				TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

				// A custom RegKey must be a valid TripleDES key length, 16 or 24 bytes.
				ICryptoTransform desEncrypt = des.CreateEncryptor(rgbKey,rgbIV);
				using(CryptoStream cs = new CryptoStream(ms,desEncrypt,CryptoStreamMode.Write))
				{
					cs.Write(bytIn, 0, bytIn.Length);
					// FlushFinalBlock writes the padded last block, which must reach ms before
					// ToArray reads it.
					cs.FlushFinalBlock();
				}

				//加密成功后，返回给客户端的是二进制数组 ， 我们需要把它转换为前台JavaScript能够识别的加密信息
				byte[] encryptStrByte = ms.ToArray();
				string encryptString = "";
				for(int i = 0; i < encryptStrByte.Length; i++)
				{
					// Bytes below 16 format as a single hex digit and get a leading zero, so every
					// byte takes exactly two characters: 10 becomes "0A".
					if(encryptStrByte[i].ToString("X").Length==1)
						encryptString+="0";
					encryptString+=encryptStrByte[i].ToString("X");  // 将字节以十六进制表示  方便JavaScript那边解密
				}

				return encryptString ;
			}
		}

        /// <remarks>
        /// <para>默认解密方式</para>
        /// <para>解密流程：DesDecode -> 转换16进制加密字符转为Byte数组，转为字符</para>
        /// </remarks>
        public static string DesDecode(string Source)
        {
            return DesDecode(Source, null, null);
        }

		/// <remarks>
		/// <para>解密流程：DesDecode -> 转换16进制加密字符转为Byte数组，转为字符</para>
		/// </remarks>
		public static string DesDecode(string Source, byte[] RegKey, byte[] RegIV)
		{
			string randStr="#$%!#^!#$^!@#%@#4234!@%!#45";
			byte[] rgbKey = new Byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10};
			if(RegKey!=null)
			{
				rgbKey = RegKey;
			}
			
			byte[] rgbIV = new Byte[]{0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x1b, 0x1c, 0x1d, 0x1e, 0x1f, 0x20};
			if(RegIV!=null)
			{
				rgbIV = RegIV;
			}

			string digest;
			//Base64与Unicode等编码均经过该处理。
			int newsize = Source.Length/2;
			byte[] resultbyte = new byte[newsize];
			int ivalue;
			int offset = 0;
			for( int index = 0; index < Source.Length; index++ ) 
			{
				// Without '%' escapes, HexUnescape returns the character at offset and advances it
				// by one, so each pass reads two digits. For example, "1F" gives 1*16 + 15 = 31,
				// which is stored at index/2 after index has moved to the odd position.
				ivalue = System.Uri.FromHex(System.Uri.HexUnescape(Source, ref offset));
				index++;
				ivalue = ivalue*16 + System.Uri.FromHex(System.Uri.HexUnescape(Source, ref offset));   
				resultbyte[index/2] = System.Convert.ToByte(ivalue);        
			}


			MemoryStream ms = new MemoryStream(resultbyte, 0, resultbyte.Length);
			TripleDESCryptoServiceProvider des=new TripleDESCryptoServiceProvider();
			//为解密设置密钥和向量
			ICryptoTransform desDecrypt= des.CreateDecryptor(rgbKey,rgbIV);
			CryptoStream cs = new CryptoStream(ms,desDecrypt,CryptoStreamMode.Read);
			//主要记忆这句话 思路： 前面用ms bytIn 等把加密信息传进来 ， 在用这里的StreamReader 读取解密后的信息。
			StreamReader sr = new StreamReader(cs,new UnicodeEncoding());
			digest = sr.ReadToEnd();
			ms.Close();
			cs.Close();
			
			// Decrypted text that does not begin with the marker throws an Exception with the
			// message "bad source"; otherwise the marker is cut off and the rest is returned.
			if( ! digest.StartsWith(randStr))
				throw new Exception("bad source");
			
			return digest.Substring(randStr.Length , digest.Length-randStr.Length );
		}
    }
}
