/*
 * Trims a process's working set on Windows NT-family systems by calling the Win32
 * SetProcessWorkingSetSize with both limits set to -1. The parameterless overload applies this to
 * the current process. Other platforms get -1 without any native call.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Caltenix.Management
{
    /// <summary>
    /// 内存管理
    /// </summary>
    public class Memory
    {
        /// <summary>
        /// 获取或设置当前库的版本。
        /// </summary>
        private static readonly System.Version myVersion = new System.Version(1, 0);

        /// <summary>
        /// 释放空闲内存
        /// </summary>
        /// <param name="hProcess"></param>
        /// <param name="dwMinimumWorkingSetSize"></param>
        /// <param name="dwMaximumWorkingSetSize"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
		static extern int SetProcessWorkingSetSize(IntPtr hProcess, 
			IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

        /// <summary>
        /// 释放空闲内存
        /// </summary>
        /// <param name="SetProcess"></param>
        /// <returns></returns>
        public static int SetProcessMemoryToMin(IntPtr SetProcess)
        {
            // The kernel32 export is only looked up on the NT platform, so the DllImport is never
            // resolved elsewhere.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both minimum and maximum asks Windows to remove as many pages as
                // possible from the working set. The native result, nonzero on success and zero on
                // failure, is returned unchanged.
                return SetProcessWorkingSetSize(SetProcess, new IntPtr(-1), new IntPtr(-1));
            }
            else return -1;
        }

        /// <summary>
        /// 释放空闲内存
        /// </summary>
        /// <returns></returns>
        public static int SetProcessMemoryToMin()
        {
            // Process.GetCurrentProcess().Handle supplies the running process, so callers need no
            // handle of their own.
            return SetProcessMemoryToMin(Process.GetCurrentProcess().Handle);
        }

    }
}
