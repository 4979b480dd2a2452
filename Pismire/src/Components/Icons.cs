/*
 * Builds a map of the gif, png and jpg files in the application's Common\Images\Icon folder, using
 * each file name as both key and value. When the cache check allows it, the map is read from and
 * stored to the in-process cache under a key built from the application cache name, so the folder
 * is only scanned on a cache miss.
 */
using System;
using System.Collections.Generic;
using HeyCacher;

namespace Pismire.Components
{
    public class Icons
    {
        /// <summary>
        /// 获取本机安装的Icon列表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> Get()
        {
            Dictionary<string, string> icons = null;

            // When CheckObjectCache(ObjectCache.Low) returns false, the cache is neither read nor
            // written, and the folder is scanned on every call.
            bool cache = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);

            string key = null;

            if (cache)
            {
                key = PismireRuntime.Application.CacheName + "_Pismire.Components.Icons";

                // The explicit cast throws InvalidCastException if the key holds another type; a
                // null entry falls through to the folder scan below.
                icons = (Dictionary<string, string>)Caches.Get(key, CacheTack.Inporc);
            }


            if (icons == null)
            {
                icons = new Dictionary<string, string>();

                //取得路径
                string path = PismireRuntime.Application.PhysicalPath + "\\Common\\Images\\Icon";

                //取得该路径下的文件
                string[] files = System.IO.Directory.GetFiles(path);

                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i].LastIndexOf('.') > -1)
                    {
                        // Lower-casing makes the extension match case-insensitive: for
                        // "...\Icon\Add.PNG" extName is ".png", so "Add.PNG" is added with its
                        // original casing.
                        string extName = files[i].Substring(files[i].LastIndexOf('.')).ToLower();

                        if (extName == ".gif" || extName == ".png" || extName == ".jpg")
                        {
                            //取得名称
                            if (files[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) > -1)
                            {
                                string name = files[i].Substring(files[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

                                icons.Add(name, name);
                            }

                        }

                    }
                }

                if (cache)
                {
                    Caches.Set(key, icons, CacheTack.Inporc);
                }
            }

            return icons;
        }
    }
}
