/*
 * Static helpers for the cache: one joins two expiration arrays into a single array, and the other
 * tests a list of names against AppSetting.Mark.
 */
namespace HeyCacher {
    using System;
    using HeyCacher.Components;
    using HeyCacher.Components.Expirations;

    /// <summary>
    /// 辅助类
    /// </summary>
    public class Helper {
        /// <summary>
        /// 合并CacheItemExpiration
        /// </summary>
        public static ICacheItemExpiration[] CombinationICacheItemExpiration(ICacheItemExpiration[] expirations1, ICacheItemExpiration[] expirations2) {
            // If only one array is null, the result is the other array itself, not a copy. If both
            // are null, the result is null, and two empty arrays (0 + 0) also give null. Example:
            // lengths 2 and 3 give a new array of 5, with the first array at 0–1 and the second at
            // 2–4.
            ICacheItemExpiration[] expirations = null;
            if (expirations1 != null && expirations2 == null)
                expirations = expirations1;
            else if (expirations1 == null && expirations2 != null)
                expirations = expirations2;
            else if ((expirations1 != null && expirations2 != null) && ((expirations1.Length + expirations2.Length) > 0)) {
                expirations = new ICacheItemExpiration[expirations1.Length + expirations2.Length];
                Array.Copy(expirations1, 0, expirations, 0, expirations1.Length);
                int size = expirations1.Length;
                Array.Copy(expirations2, 0, expirations, size, expirations2.Length);
            }
            return expirations;
        }

        /// <summary>
        /// Passes if any entry of AvailableIn equals any entry of AppSetting.Mark by ordinal string
        /// comparison; an empty array gives false.
        /// </summary>
        public static bool ValidateAvailableIn(string[] AvailableIn) {
            bool pass = false;

            foreach (string s in AvailableIn) {
                foreach (string mark in AppSetting.Mark) {
                    if (s == mark)
                        pass = true;
                }
            }
            return pass;
        }


    }
}
