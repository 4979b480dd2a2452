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
            Dictionary<string, string> res = null;

            bool cache = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);

            string key = null;

            if (cache)
            {
                key = PismireRuntime.Application.CacheName + "_Pismire.Components.Icons";

                res = (Dictionary<string, string>)Caches.Get(key, CacheTack.Inporc);
            }


            if (res == null)
            {
                res = new Dictionary<string, string>();

                //取得路径
                string path = PismireRuntime.Application.PhysicalPath + "\\Common\\Images\\Icon";

                //取得该路径下的文件
                string[] array = System.IO.Directory.GetFiles(path);

                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i].LastIndexOf('.') > -1)
                    {
                        string extName = array[i].Substring(array[i].LastIndexOf('.')).ToLower();

                        if (extName == ".gif" || extName == ".png" || extName == ".jpg")
                        {
                            //取得名称
                            if (array[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) > -1)
                            {
                                string name = array[i].Substring(array[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);

                                res.Add(name, name);
                            }

                        }

                    }
                }

                if (cache)
                {
                    Caches.Set(key, res, CacheTack.Inporc);
                }
            }

            return res;
        }
    }
}
