/*
 * Streams a file to the HTTP client in throttled chunks and supports single byte-range requests so
 * downloads can resume. The shorter overloads fill in the current request and response and always
 * clear the response first. The full overload opens the file, sets headers, and seeks to the
 * requested start. It then writes 10240-byte chunks with a sleep after each until the range is
 * sent or the client disconnects, returning false on any exception and true otherwise.
 */
using System;
using System.Text;
using System.IO;
using System.Web;
using System.Threading;

namespace Caltenix.Web
{
    /// <summary>
    /// Response 大文件下载
    /// </summary>
    public class Response
    {
        /// <summary>
        /// 响应文件
        /// </summary>
        public static bool ResponseFile(string FileName, string FileFullPath, long DownloadSpeed, bool IsDownload)
        {
            return ResponseFile(HttpContext.Current.Request, HttpContext.Current.Response, FileName, FileFullPath, DownloadSpeed, IsDownload, false);
        }

        /// <summary>
        /// 响应文件
        /// </summary>
        public static bool ResponseFile(HttpRequest Context_Request, HttpResponse Context_Response, string FileName, string FileFullPath, long DownloadSpeed, bool IsDownload)
        {
            return ResponseFile(Context_Request, Context_Response, FileName, FileFullPath, DownloadSpeed, IsDownload, false);
        }

        /// <summary>
        /// 响应文件
        /// </summary>
        public static bool ResponseFile(HttpRequest Context_Request, HttpResponse Context_Response, string FileName, string FileFullPath, long DownloadSpeed, bool IsDownload, bool DontClearResponse)
        {
            // DownloadSpeed is given in kilobytes per second.
            DownloadSpeed = DownloadSpeed * 1024;

            try
            {
                using (FileStream File = new FileStream(FileFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (BinaryReader BReader = new BinaryReader(File))
                    {
                        try
                        {
                            //获取文件的大小
                            long FileLength = File.Length;
                            // The detected encoding is used only to URL-encode the file name in
                            // Content-Disposition.
                            System.Text.Encoding encoding = Caltenix.Text.Encoding.Main.GetEncoding(File, System.Text.Encoding.UTF8);
                            long StartPos = 0;
                            long EndPos = FileLength - 1;

                            //DontClearResponse 真实流
                            if (!DontClearResponse)
                            {
                                //清除缓冲区流中的所有内容输出
                                Context_Response.Clear();
                            }

                            //指定Accept-Ranges接受请求字节范围信息
                            Context_Response.AddHeader("Accept-Ranges", "bytes");

                            // With buffering off, each BinaryWrite is sent as it is made rather
                            // than held until the end.
                            Context_Response.Buffer = false;

                            int MaxCount = 10240;
                            // The pause per chunk comes from integer division. A speed of 100
                            // gives 102400 bytes/s, 10240000 / 102400 = 100, plus 1 makes 101 ms
                            // per 10 KB chunk. A speed of 0 throws here, and the method returns
                            // false.
                            int SleepPer = (int)Math.Floor((double)(1000 * MaxCount / DownloadSpeed)) + 1;

                            string[] Range;
                            if (Context_Request.Headers["Range"] != null)
                            {
                                Context_Response.StatusCode = 206;
                                Range = Context_Request.Headers["Range"].Split(new char[] { '=', '-' });
                                //bytes=起始-, bytes=起始-结束 或 bytes=-末尾长度
                                StartPos = Range[1] == string.Empty ? Math.Max(0, FileLength - System.Convert.ToInt64(Range[2])) : System.Convert.ToInt64(Range[1]);
                                if (Range[1] != string.Empty && Range[2] != string.Empty) EndPos = Math.Min(System.Convert.ToInt64(Range[2]), FileLength - 1);
                            }//End

                            //添加头部Content-Length 指定内容长度
                            Context_Response.AddHeader("Content-Length", (EndPos + 1 - StartPos).ToString());

                            if (Context_Response.StatusCode == 206)
                            {
                                Context_Response.AddHeader("Content-Range", string.Format(" bytes {0}-{1}/{2}", StartPos, EndPos, FileLength));
                            }

                            Context_Response.AddHeader("Connection", "Keep-Alive");

                            //按照二进制流类型传输
                            if (IsDownload)
                            {
                                Context_Response.ContentType = "application/octet-stream";

                                //添加头部Content-Disposition 指定内容描述和可能的默认文件名 如：attachment;filename=123.txt
                                Context_Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FileName, encoding));
                            }

                            BReader.BaseStream.Seek(StartPos, SeekOrigin.Begin);
                            // The chunk count is the range length divided by 10240, plus one. A
                            // 25000-byte range takes 3 passes of 10240, 10240 and 4520 bytes; an
                            // exact multiple gives a final pass that reads nothing.
                            int MaxLoop = (int)(Math.Floor((double)((EndPos + 1 - StartPos) / MaxCount)) + 1);

                            for (int task = 0; task < MaxLoop; task++)
                            {
                                if (Context_Response.IsClientConnected)
                                {
                                    // Each pass reads at most up to EndPos, measured from the
                                    // current stream position, so the last chunk is trimmed to the
                                    // range.
                                    Context_Response.BinaryWrite(BReader.ReadBytes((int)Math.Min(MaxCount, EndPos + 1 - BReader.BaseStream.Position)));

                                    Thread.Sleep(SleepPer);
                                }
                                else
                                {
                                    // A disconnected client ends the loop early; the method still
                                    // returns true.
                                    task = MaxLoop;
                                }
                            }
                        }
                        catch
                        {
                            return false;
                        }
                        finally
                        {
                            BReader.Close();
                            File.Close();
                        }
                    }//End
                }//End
            }
            catch
            {
                return false;
            }

            return true;
        }//End
    }//End class
}//End namespace
