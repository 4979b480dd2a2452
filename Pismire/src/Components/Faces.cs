/*
 * Supplies URLs of the built-in male, female and default face images. Get builds a map of every
 * gif, png or jpg file name in the site's Member\Images\Face folder. When the application's low
 * object cache is on, Get reads the folder once and keeps the map in the in-process cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HeyCacher;
using Pismire.Components;

namespace Pismire.Components
{
    /// <summary>
    /// 表情类
    /// </summary>
    public class Faces
    {
        /// <summary>
        /// 得到一个男面孔
        /// </summary>
        public static string ManFace{get {return PismireContext.Current.SiteUrl + "\\Member\\Images\\Face\\Man.gif";}}

       /// <summary>
       /// 得到一个女面孔
       /// </summary>
        public static string WomanFace{get { return PismireContext.Current.SiteUrl + "\\Member\\Images\\Face\\Woman.gif";}}

       /// <summary>
       /// 得到一个默认的面孔
       /// </summary>
        public static string DefaultFace{get { return PismireContext.Current.SiteUrl + "\\Member\\Images\\Face\\Default.gif"; }}

        /// <summary>
        /// 从Member\Images\Face文件夹中获取全部表情图片(gif、png、jpg)的文件名
        /// </summary>
        public static Dictionary<string, string> Get()
        {
            // Stays null when caching is off, which forces a folder scan on every call.
            Dictionary<string, string> _Faces = null;

            //首先检查缓存注重低水平缓存
            bool cached = PismireRuntime.Application.CheckObjectCache(ObjectCache.Low);

            //打开缓存检查名称缓存
            string _cacheKey = null;
            if (cached)
            {
                _cacheKey = PismireRuntime.Application.CacheName + "_Pismire.Components.Faces";
                // A missing entry, or a cached object that is not a string dictionary, yields null
                // through the as cast and falls through to a rescan.
                _Faces = HeyCacher.Caches.Get(_cacheKey, CacheTack.Inporc) as Dictionary<string, string>;
            }

            //如果缓存中没有则从文件夹读取
            if (_Faces == null)
            {

                _Faces = new Dictionary<string, string>();

                //从文件中获得表情
                string FacesPath = PismireRuntime.Application.PhysicalPath + @"\Member\Images\Face";
                // Directory.GetFiles throws DirectoryNotFoundException if the folder is absent. It
                // returns full paths and does not search subfolders.
                string[] Files = Directory.GetFiles(FacesPath);
                for (int i = 0; i < Files.Length; i++)
                {
                    if (-1 != Files[i].LastIndexOf('.'))
                    {
                        // The extension is taken from the last dot and lower-cased, so Smile.GIF
                        // matches but Smile.jpeg does not.
                        string extName = Files[i].Substring(Files[i].LastIndexOf('.')).ToLower();
                        if (extName == ".gif" || extName == ".png" || extName == ".jpg")
                        {
                            if (-1 != Files[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar))
                            {
                                string Name = Files[i].Substring(Files[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                                // Key and value are both the bare file name. GetFiles lists each
                                // file in one folder once, so Add never meets a duplicate key.
                                _Faces.Add(Name,Name);
                            }
                        }
                    }
                }

                //打开缓存/来设置缓存
                if (cached)
                {
                    // Stored under the key built above. With caching off, the freshly read map is
                    // returned without being kept.
                    Caches.Set(_cacheKey, _Faces, CacheTack.Inporc);
                }
            }

            return _Faces;
        }
    }
}
