/*
 * Reads the processor ID of the local machine through WMI by enumerating the Win32_Processor
 * instances.
 */
using System.Management;

namespace Caltenix.Management
{
    /// <summary>
    /// Machine 硬件信息类
    /// </summary>
    public class Machine
    {
        /// <summary>
        /// 获取服务器CPU序列号
        /// </summary>
        public static string GetCPUID()
        {
            string cpu = string.Empty;

            ManagementClass managementClass = new ManagementClass("Win32_Processor");
            ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

            foreach (ManagementObject managementObject in managementObjectCollection)
            {
                // Only the first non-empty ProcessorId is kept; with no processor instances the
                // result stays an empty string.
                if (cpu == string.Empty)
                {
                    cpu = managementObject.Properties["ProcessorId"].Value.ToString();
                }
            }

            return cpu;
        }
    }
}
