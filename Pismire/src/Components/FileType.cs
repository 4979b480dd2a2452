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
                bool ok;
                string key = null;

                ok = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);
                if (ok)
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

                    if (ok)
                        Caches.Set(key, datas, CacheTack.Inporc);
                }

                return datas;
            }
        }

        #endregion
    }
}
