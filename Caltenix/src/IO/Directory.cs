/*
 * Reports whether a directory exists and, when asked, tries to create it, turning any creation
 * failure into false instead of an exception.
 */
using System;

namespace Caltenix.IO
{
    /// <summary>
    /// 目录辅助类
    /// </summary>
    public class Directory
    {
        /// <summary>
        /// 目录是否存在，create为真时不存在则创建
        /// </summary>
        public static bool Exists(string path, bool create)
        {
            if (System.IO.Directory.Exists(path))
                return true;
            if (!create)
                return false;
            try
            {
                System.IO.Directory.CreateDirectory(path);
                return true;
            }
            catch
            {
                // Every exception from CreateDirectory, such as a bad path or denied access, ends
                // here as false.
                return false;
            }
        }
    }
}
