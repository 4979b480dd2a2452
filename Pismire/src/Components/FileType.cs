/*
 * Returns a table that maps file extensions to MIME type strings, with three image entries (.gif,
 * .jpg, .png). If the application's object-cache check passes for ObjectCache.Low, the table is
 * read from the in-process cache under a key built from the cache name and this type's name, and
 * built and stored there on a miss. Otherwise a new table is built on each read.
 */
using System.Collections.Generic;
using System.Web;
using System.Drawing;
using HeyCacher;

namespace Pismire.Components
{
    /// <summary>
    /// 文件
    /// </summary>
    public class FileType
    {
        #region 公共

        /// <summary>
        /// 获取支持的 MIME 类型列表
        /// </summary>
        public static Dictionary<string, string> Image
        {
            get
            {
                Dictionary<string, string> datas = null;
                bool useCache;
                string key = null;

                useCache = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);
                if (useCache)
                {
                    key = PismireRuntime.Application.CacheName + "_" + typeof(FileType).ToString() + ".Image";
                    datas = Caches.Get(key, CacheTack.Inporc) as Dictionary<string, string>;
                }

                if (datas == null)
                {
                    datas = new Dictionary<string, string>();

                    datas.Add(".gif", "image/gif");
                    datas.Add(".jpg", "image/pjpeg");
                    datas.Add(".png", "image/x-png");

                    if (useCache)
                        Caches.Set(key, datas, CacheTack.Inporc);
                }

                return datas;
            }
        }

        #endregion
    }
}
