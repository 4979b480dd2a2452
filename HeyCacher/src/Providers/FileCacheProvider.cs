/*
 * Stores cache items as serialized files under a configured root directory and tracks their
 * expirations in a shared in-memory table. Initialize reads the path settings and starts a
 * background scheduler that a polling timer drives to remove expired items. Each read, insert and
 * remove first works out the file path. That path is a caller-given SavePath under the root, or
 * else a hashed key spread over nested folders. Get and Remove take a per-item monitor on the
 * table's ExpirationItem before acting, so they take turns with the background expiration work.
 * File I/O retries for a short while when another handle holds the file (a sharing or lock
 * conflict); any other exception, or a conflict that lasts, is logged and reported as failure.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using System.Web;
using System.IO;
using System.Security.Cryptography;
using HeyCacher.Components;
using HeyCacher.Components.Scavenger;
using log4net;
using HeyCacher.Components.Expirations;

namespace HeyCacher.Providers
{
    public class FileCacheProvider : CacheProvider
    {
        /// <summary>
        /// Absolute directory that holds every cache file; a value starting with '~' is mapped
        /// through the current HTTP request during Initialize.
        /// </summary>
        private string m_RootPath;

        /// <summary>
        /// Number of nested folder levels placed between the root and a hashed file name; it stays
        /// 0 unless configured.
        /// </summary>
        private int m_PathDepth;

        /// <summary>
        /// Text prefixed to every key before hashing, so changing it makes all existing hashed
        /// files unreachable.
        /// </summary>
        private string m_FileNameMark;

        /// <summary>
        /// 缓存文件根路径
        /// </summary>
        public string RootPath
        {
            get { return m_RootPath; }
        }
        /// <summary>
        /// 路径深度
        /// </summary>
        public int PathDepth
        {
            get { return m_PathDepth; }
        }
        /// <summary>
        /// 文件唯一标志
        /// </summary>
        public string FileNameMark
        {
            get { return m_FileNameMark; }
        }

        /// <summary>
        /// Reads RootPath, PathDepth, FileNameMark and ScavengInSeconds, removing each key from the
        /// collection once read. It then starts the expiration machinery even when config is null.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            // Default polling interval for the expiration timer when ScavengInSeconds is not
            // configured.
            int scavengPollSeconds = 10;

            // The base class is initialized before any provider-specific key is read.
            base.Initialize(name, config);

            if (config != null)
            {
                #region 初始化路径

                if (config["RootPath"] != null)
                {
                    m_RootPath = config["RootPath"];
                    config.Remove("RootPath");
                    // Mapping '~' needs HttpContext.Current, so a relative root only works when
                    // Initialize runs inside a request.
                    if (!string.IsNullOrEmpty(m_RootPath) && m_RootPath[0] == '~')
                    {
                        //如果路径为相对路径的话
                        m_RootPath = HttpContext.Current.Server.MapPath(m_RootPath);
                    }
                    else if (!string.IsNullOrEmpty(m_RootPath))
                    {
                        // 相对路径按当前目录取得完整路径（Mono只在完整路径中接受反斜杠）
                        m_RootPath = Path.GetFullPath(m_RootPath);
                    }
                }

                #endregion

                if (config["PathDepth"] != null)
                {
                    // int.Parse throws on a non-numeric value, so a bad PathDepth stops
                    // initialization.
                    m_PathDepth = int.Parse(config["PathDepth"]);
                    config.Remove("PathDepth");
                }

                if (config["FileNameMark"] != null)
                {
                    //指定key值与缓存文件名称的标识，如果修改了这个值，原来的缓存将消失
                    m_FileNameMark = config["FileNameMark"];
                    config.Remove("FileNameMark");
                }

                

                if (config["ScavengInSeconds"] != null)
                {
                    scavengPollSeconds = int.Parse(config["ScavengInSeconds"]);
                    config.Remove("ScavengInSeconds");
                }
            }

            // The task scans this provider's items; the scheduler runs it, and the timer below
            // triggers the scheduler every scavengPollSeconds.
            ExpirationTask expirationTask = new ExpirationTask(this);
            BackgroundScheduler scheduler = new BackgroundScheduler(expirationTask);

            scheduler.Start();

            ScavengerTimer timer = new ScavengerTimer();

            timer.StartPolling(scheduler.ExpirationTimeoutExpired, scavengPollSeconds);

        }

        /// <summary>
        /// Always -1, because the file store keeps no item count.
        /// </summary>
        public override int Count
        {
            get { return -1;}
        }

        /// <summary>
        /// Picks the file the same way as GetCacheItem, innerInsert and realRemove do, and all four
        /// must agree. The file is the SavePath under the root when one is given, otherwise the
        /// hashed key path. Only the file's existence is checked, not whether it has expired.
        /// </summary>
        public override bool Contains(string Key, CacheTack cacheTack)
        {
            string fileFullName = null;
            if (cacheTack == null || string.IsNullOrEmpty(cacheTack.SavePath))
            {
                fileFullName = BuildFileFullPath(GetMd5Key(Key));
            }
            else
            {
                fileFullName = GetFullPath(cacheTack.SavePath);
            }
            return File.Exists(fileFullName);
        }

        /// <summary>
        /// Returns the stored item, or null when no file exists or the item has expired; an expired
        /// item's file is deleted on the way. A key not yet in ExpirationItemTable is read from
        /// disk and registered with the expirations stored in the file. The table entry's monitor
        /// is then held while expiry is checked.
        /// </summary>
        public override CacheItem GetCacheItem(string Key, CacheTack cacheTack)
        {
            string fileFullPath = null;
            CacheItem ci = null;
            if (cacheTack == null || string.IsNullOrEmpty(cacheTack.SavePath))
            {
                fileFullPath = BuildFileFullPath(GetMd5Key(Key));
            }
            else
            {
                fileFullPath = GetFullPath(cacheTack.SavePath);
            }

            ExpirationItem eitem = null;

            bool expirationLockAcquired;

            // this do-loop tries to get the expiration lock for this item. It exists to avoid
            // race conditions that can happen if two threads can be trying to access the given
            // item at the same time (e.g. a Remove thread and a scavenger thread)
            do
            {
                lock (ExpirationItemTable.SyncRoot)
                {

                    // First access since start or Flush: the file is read here, under the table
                    // lock, so only one thread registers the key.
                    if (!ExpirationItemTable.ContainsKey(Key))
                    {
                        ci = innerGet(fileFullPath);

                        if (ci != null)
                        {
                            eitem = new ExpirationItem(Key, ci.Priority, ci.RefreshAction, ci.Expirations);
                            ExpirationItemTable.Add(Key, eitem);
                        }
                        else
                        {
                            // if the thing doesn't exist, stop trying (an entry seen in an earlier
                            // pass was removed meanwhile, and its lock was never taken)
                            eitem = null;
                            break;
                        }

                    }
                    else
                    {
                        eitem = (ExpirationItem)ExpirationItemTable[Key];
                    }

                    // TryEnter, not Enter, is used while the table lock is held, so a thread
                    // already owning the item's monitor is never waited on inside the table lock.
                    expirationLockAcquired = System.Threading.Monitor.TryEnter(eitem);
                }

                if (!expirationLockAcquired)
                {
                    // someone else has the lock right now (favor scavengers over getters),
                    // yield to the OS and try again
                    System.Threading.Thread.Sleep(0);
                }
            } while (!expirationLockAcquired);

            
            if (eitem != null)
            {
                // Expired: the entry is marked as touched, dropped from the table and its file
                // deleted, so the next Get finds nothing.
                if (eitem.HasExpired())
                {
                    eitem.TouchedByUserAction(true);
                    ExpirationItemTable.Remove(Key);
                    // at this point we still have the expiration lock, and record was found to have expired
                    realRemove(Key, cacheTack);
                    System.Threading.Monitor.Exit(eitem);
                    return null;
                }
            }

            // we are about to return the value, release the expiration lock
            if (eitem != null)
            {
                eitem.TouchedByUserAction(false);
                System.Threading.Monitor.Exit(eitem);
            }


            // When the key was already tracked, the file has not been read yet in this call, so it
            // is read now.
            if (ci == null)
            {
                ci = innerGet(fileFullPath);
            }

            if (ci == null)
            {
                // this is the easy case - no one had it, so return a miss
                return null;
            }

            return ci;
        }

        /// <summary>
        /// 内部获取缓存方法
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private CacheItem innerGet(string filename)
        {
            CacheItem ci = null;
            if (File.Exists(filename))
            {
                byte[] content = ReadFile(filename);
                if (content != null)
                {
                    ci = Caltenix.Serialization.Deserialize(content, XmlSerialize, DataCompress) as CacheItem;
                }
            }
            return ci;
        }

        /// <summary>
        /// Stores ci on disk, at the file Contains picks for the key and tack. When the key already
        /// exists and Replace is false, nothing is written, the existing value is returned and
        /// inserted stays false; an existing item that has expired is dropped and ci is written.
        /// With Replace true, the old item is removed first. The return value is ci.realValue on a
        /// successful write, otherwise null.
        /// </summary>
        protected override object innerInsert(bool Replace, CacheItem ci, CacheTack cacheTack, out bool inserted)
        {
            inserted = false;
            string fileFullPath = null;

            ICacheItemExpiration[] localExpirations;

            if (Contains(ci.Key, cacheTack))
            {

                if (Replace)
                {
                    Remove(ci.Key, cacheTack);
                }
                else
                {
                    // 已过期的项在读取时被删除，照常写入新项
                    CacheItem old = GetCacheItem(ci.Key, cacheTack);
                    if (old != null)
                        return old.realValue;
                }
            }
            
            // no items exists, simply add
            InsertCacheItemExpiration(ci, out localExpirations);

           
            if (cacheTack == null || string.IsNullOrEmpty(cacheTack.SavePath))
            {
                fileFullPath = BuildFileFullPath(GetMd5Key(ci.Key));
            }
            else
            {
                fileFullPath = GetFullPath(cacheTack.SavePath);
            }

            
            byte[] content = Caltenix.Serialization.Serialize(ci, XmlSerialize, DataCompress);
            // inserted reflects only whether the file write succeeded.
            inserted = WriteFile(fileFullPath, content);
           
            if (inserted)
            {
                return ci.realValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the expiration list kept in ExpirationItemTable. Nulls are dropped, and an
        /// INetCacheItemExpiration is kept only when Helper.ValidateAvailableIn accepts its
        /// AvailableIn value. When nothing remains, LocalExpirations stays null. An existing table
        /// entry for the key is left unchanged, so only a key not yet tracked gets the new list.
        /// </summary>
        private void InsertCacheItemExpiration(CacheItem ci, out ICacheItemExpiration[] LocalExpirations)
        {
            LocalExpirations = null;
            if (ci.Expirations == null)
            {
                return;
            }
            List<ICacheItemExpiration> ListCacheItemExpiration = new List<ICacheItemExpiration>();

            foreach (var item in ci.Expirations)
            {
                if (item is INetCacheItemExpiration)
                {
                    bool available = Helper.ValidateAvailableIn(((INetCacheItemExpiration)item).AvailableIn());
                    if (available)
                    {
                        ListCacheItemExpiration.Add(item);
                    }
                    continue;
                }
                if (item != null)
                {
                    ListCacheItemExpiration.Add(item);
                }
            }

            if (ListCacheItemExpiration.Count > 0)
            {
                LocalExpirations = new ICacheItemExpiration[ListCacheItemExpiration.Count];

                ListCacheItemExpiration.CopyTo(LocalExpirations);
            }

            // update our local expiration policy on this object instance and store it away in our expiration/scavenging hash table
            ExpirationItem ei = null;

            lock (ExpirationItemTable.SyncRoot)
            {
                if (!ExpirationItemTable.Contains(ci.Key))
                {
                    ei = new ExpirationItem(ci.Key, ci.Priority, ci.RefreshAction, LocalExpirations);

                    ExpirationItemTable[ci.Key] = ei;

                }
                else
                {
                    ei = (ExpirationItem)ExpirationItemTable[ci.Key];
                }
            }
            
        }

        /// <summary>
        /// Removes a key in order: read it if its file exists, take its monitor, drop the table
        /// entry, then delete the file. Returns true only when an item was read and its file was
        /// deleted. When GetCacheItem finds the item expired it has already deleted the file and
        /// returns null, so this returns false.
        /// </summary>
        public override bool Remove(string Key, CacheTack cacheTack, CacheItemRemovedReason removalReason)
        {
            CacheItem ci = null;
            ExpirationItem ei = null;
            if (Contains(Key, cacheTack))
            {
                // Reading also registers the key in the table if it was not tracked, so the lock
                // loop below finds an entry.
                ci = GetCacheItem(Key, cacheTack);
            }

            bool expirationLockAcquired;

            // this do-loop tries to get the expiration lock for this item. It exists to avoid
            // race conditions that can happen if two threads can be trying to access the given
            // item at the same time (e.g. a Remove thread and a scavenger thread)
            do
            {
                lock (ExpirationItemTable.SyncRoot)
                {
                    // Leaving here keeps ei null, so no table or monitor step runs.
                    if (!ExpirationItemTable.ContainsKey(Key))
                    {
                        // there is no item in the arrays
                        ei = null;
                        break;
                    }

                    ei = (ExpirationItem)ExpirationItemTable[Key];

                    expirationLockAcquired = System.Threading.Monitor.TryEnter(ei);
                }

                if (!expirationLockAcquired)
                {
                    // someone else has the lock right now (favor scavengers over getters),
                    // yield to the OS and try again
                    System.Threading.Thread.Sleep(0);
                }

            } while (!expirationLockAcquired);

            
            if (ei != null)
            {
                ei.TouchedByUserAction(true);
                ExpirationItemTable.Remove(Key);
            }

            // release the expiration lock
            if (ei != null)
            {
                System.Threading.Monitor.Exit(ei);
            }

            if (ci != null)
            {
                if (realRemove(Key, cacheTack))
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the file for a key, using the same path rule as Contains and GetCacheItem.
        /// </summary>
        private bool realRemove(string Key, CacheTack cacheTack)
        {
            string filename = null;
            if ( cacheTack == null || string.IsNullOrEmpty(cacheTack.SavePath))
            {
                filename = BuildFileFullPath(GetMd5Key(Key));
            }
            else
            {
                filename = GetFullPath(cacheTack.SavePath);
            }
            return DeleteFile(filename);
        }

        /// <summary>
        /// Starts a new, empty synchronized table before the directory is deleted, so expirations
        /// tracked earlier are forgotten.
        /// </summary>
        public override void Flush()
        {
            ExpirationItemTable = Hashtable.Synchronized(new Hashtable());
            DeleteDirectory(m_RootPath);
        }

        internal override IDictionaryEnumerator CreateEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Key is FileNameMark + key, MD5-hashed over UTF-8 bytes. BitConverter gives "AB-CD-…" in
        /// uppercase; removing the dashes leaves 32 uppercase hex characters.
        /// </summary>
        private string GetMd5Key(string key)
        {
            string strNewKey = m_FileNameMark + key;
            MD5 md5 = MD5.Create();
            byte[] hashMD5 = md5.ComputeHash(Encoding.UTF8.GetBytes(strNewKey));
            return BitConverter.ToString(hashMD5).Replace("-", String.Empty);
        }

        /// <summary>
        /// Each level i adds a folder named by the first i+1 hash characters. For example, with
        /// root "D:\cache", PathDepth 2 and a hash starting "3F2A", the path is
        /// "D:\cache\3\3F\3F2A….heycache".
        /// </summary>
        private string BuildFileFullPath(string md5Key)
        {
            StringBuilder strPath = new StringBuilder(m_RootPath);

            // Indexing the last character throws if RootPath is empty or null.
            if (m_RootPath[m_RootPath.Length - 1] != '\\') strPath.Append("\\");
            for (int i = 0; i < m_PathDepth; i++)
            {
                strPath.Append(md5Key.Substring(0, i + 1)).Append("\\");
            }
            strPath.Append(md5Key + ".heycache");

            return strPath.ToString();
        }

        /// <summary>
        /// Puts a caller-given relative path under the root. Every letter-colon pair such as "C:"
        /// is removed and forward slashes become backslashes, so "data/a.xml" under "D:\cache"
        /// becomes "D:\cache\data\a.xml".
        /// </summary>
        private string GetFullPath(string FilePath)
        {
            Regex rex = new Regex("[A-Za-z]{1}:\\+?", RegexOptions.Compiled);
            FilePath = rex.Replace(FilePath, "");

            FilePath = FilePath.Replace("/", "\\");
            StringBuilder strPath = new StringBuilder(m_RootPath);

            if (m_RootPath[m_RootPath.Length - 1] != '\\') strPath.Append("\\");

            strPath.Append(FilePath);

            return strPath.ToString();
        }

        /// <summary>
        /// Reads the whole file into one buffer sized from the stream length. While another
        /// thread writes the file, the open is retried as in WriteFile; a file deleted since the
        /// caller saw it gives null.
        /// </summary>
        private byte[] ReadFile(string filename)
        {
            DateTime giveUp = DateTime.Now.AddSeconds(1);
            while (true)
            {
                try
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, (int)fs.Length);
                        return buffer;
                    }
                }
                catch (IOException err) when (IsTransient(err, giveUp))
                {
                    Thread.Sleep(1);
                }
                catch (FileNotFoundException)
                {
                    // 检查之后文件被另一线程删除（删除或覆盖写入该项），按不存在处理
                    return null;
                }
            }
        }

        /// <summary>
        /// True for a sharing or lock conflict (another handle holds the file) until giveUp; any
        /// other IOException, such as a full disk or a too-long path, is not worth a retry.
        /// </summary>
        private static bool IsTransient(IOException err, DateTime giveUp)
        {
            int code = err.HResult & 0xFFFF;
            return (code == 32 || code == 33) && DateTime.Now < giveUp;
        }

        /// <summary>
        /// Writes the bytes, replacing any existing file (FileMode.Create); no reader opens it
        /// before it is whole (FileShare.None). It returns false when Caltenix's directory check
        /// fails. A sharing conflict is retried every millisecond for up to a second. Any other
        /// exception, or a conflict that lasts, is logged and gives false.
        /// </summary>
        private bool WriteFile(string filename, byte[] content)
        {
            if (!Caltenix.IO.Directory.Exists(Path.GetDirectoryName(filename.Replace('\\', Path.DirectorySeparatorChar)), true)) return false;

            bool done = false;
            FileStream fs;
            DateTime giveUp = DateTime.Now.AddSeconds(1);
            do
            {
                try
                {
                    using (fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        fs.Write(content, 0, content.Length);
                    }
                    done = true;
                }
                catch (IOException err) when (IsTransient(err, giveUp))
                {
                    // 文件被占用时重试
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception ex)
                {
                    Caches.log.Error("写文件的时候发生了未知错误，路径为：" + filename, ex);
                    // 其他错误，直接返回false，不进行重试
                    return false;
                }


            } while (!done);

            return true;
        }

        /// <summary>
        /// Deletes one file with the same retry and logging rule as WriteFile; a failing directory
        /// check is logged and gives false.
        /// </summary>
        private bool DeleteFile(string filename)
        {
            if (!Caltenix.IO.Directory.Exists(Path.GetDirectoryName(filename.Replace('\\', Path.DirectorySeparatorChar)), false))
            {
                Caches.log.Error("文件路径无法找到(自动创建目录已打开)，文件路径为：" + filename);
                return false;
            }

            bool done = false;
            DateTime giveUp = DateTime.Now.AddSeconds(1);
            do
            {
                try
                {
                    File.Delete(filename);
                    done = true;
                }
                catch (IOException err) when (IsTransient(err, giveUp))
                {
                    // 文件被占用时重试
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception ex)
                {
                    Caches.log.Error("删除文件的时候发生了未知错误，路径为：" + filename, ex);
                    // 其他错误，直接返回false，不进行重试
                    return false;
                }


            } while (!done);

            return true;
        }

        /// <summary>
        /// Returns false when the directory does not exist, and true once it has been renamed to a
        /// GUID name beside it and deleted recursively. A sharing conflict is retried with the
        /// same GUID name as in WriteFile; any other error is logged and gives false.
        /// </summary>
        private bool DeleteDirectory(string directoryName)
        {
            if (!Directory.Exists(directoryName)) return false;

            bool done = false;
            DateTime giveUp = DateTime.Now.AddSeconds(1);

            string tmpName = Path.Combine(Path.GetDirectoryName(directoryName.TrimEnd('\\', '/')), Guid.NewGuid().ToString());
            do
            {
                try
                {
                    // 先移动文件，防止出现有文件正在进行写入操作
                    Directory.Move(directoryName, tmpName);
                    // 删除目录文件
                    Directory.Delete(tmpName, true);
                    done = true;
                }
                catch (IOException err) when (IsTransient(err, giveUp))
                {
                    // 文件被占用时重试
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception ex)
                {
                    Caches.log.Error("删除目录的时候发生了未知错误，目录为：" + directoryName, ex);
                    // 其他错误，直接返回false，不进行重试
                    return false;
                }


            } while (!done);

            return true;
        }
    }
}
