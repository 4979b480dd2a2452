/*
 * Expires a cache item when its file is deleted or its last write time differs, in either
 * direction, from the time recorded at creation. Access and registration change nothing.
 */
using System;
using System.IO;

namespace HeyCacher.Components.Expirations
{
    /// <summary>
    /// 文件依赖过期策略：文件被修改或删除即过期
    /// </summary>
    [Serializable]
    public class FileDependency : ICacheItemExpiration
    {
        private string fileName;
        private DateTime lastModifiedTime;

        public FileDependency() { }

        /// <summary>
        /// 文件不存在时抛出FileNotFoundException
        /// </summary>
        public FileDependency(string fullFileName)
        {
            this.innerCreate(fullFileName);
        }

        /// <summary>
        /// 依赖文件的完整路径
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        public void Create(params string[] Params)
        {
            // Only the first configuration parameter is used, as the path.
            this.innerCreate(Params[0]);
        }

        private void innerCreate(string fullFileName)
        {
            if (!File.Exists(fullFileName))
                throw new FileNotFoundException("依赖文件不存在", fullFileName);
            // A relative name is resolved against the current directory once, so a later change of
            // directory does not move the watched file.
            this.fileName = Path.GetFullPath(fullFileName);
            this.lastModifiedTime = File.GetLastWriteTime(this.fileName);
        }

        public bool HasExpired()
        {
            return !File.Exists(this.fileName) || File.GetLastWriteTime(this.fileName) != this.lastModifiedTime;
        }

        public void Notify() { }

        public void Initialize(ExpirationItem owningCacheItem) { }
    }
}
