/*
 * Runs one cleanup pass over the cache in two phases. DoExpirations takes the table from
 * CurrentCacheState; MarkAsExpired sets WillBeExpired on each item whose HasExpired is true;
 * PrepareForSweep is an empty virtual hook between the phases; SweepExpiredItemsFromCache asks the
 * ICacheOperations instance to remove each flagged item with reason Expired. Both phases hold the
 * item's monitor, taken by spinning on Monitor.TryEnter, while they check or remove it, so this
 * work never overlaps with other code that locks the same item. The phase methods are virtual so a
 * subclass can replace one.
 */
using System;
using System.Collections;
using System.Threading;

namespace HeyCacher.Components.Scavenger
{
    /// <summary>
    /// ExpirationTask是清道夫的执行主体。
    /// 该类包含了标记和删除失效对象的方法
    /// </summary>
    public class ExpirationTask
    {
        /// <summary>
        /// Source of the cache table and of the removal call, supplied once by the constructor.
        /// </summary>
        private ICacheOperations cacheOperations;

        /// <summary>
        /// 构造函数，初始化calcheOperations
        /// </summary>
        /// <param name="cacheOperations">实现了ICacheOperations接口的对象实例</param>
        public ExpirationTask(ICacheOperations cacheOperations)
        {
            this.cacheOperations = cacheOperations;
        }

        /// <summary>
        /// 执行清理缓存清道夫任务
        /// </summary>
        public void DoExpirations()
        {
            Hashtable cache = cacheOperations.CurrentCacheState;

            // 标记失效的缓存对象
            int markedCount = this.MarkAsExpired(cache);

            // 清理前工作
            this.PrepareForSweep();

            //删除失效的缓存对象
            int sweptCount = this.SweepExpiredItemsFromCache(cache);
        }

        /// <summary>
        /// 标记为失效
        /// </summary>
        /// <param name="liveCacheRepresentation">包含所有缓存对象的Hash</param>
        /// <returns>失效对象的个数</returns>
        public virtual int MarkAsExpired(Hashtable liveCacheRepresentation)
        {
            Int32 counter = 0;

            foreach (ExpirationItem cachedItem in liveCacheRepresentation.Values)
            {
                try
                {
                    bool lockTaken = false;

                    // TryEnter returns at once; Sleep(0) gives up the rest of the time slice and
                    // the loop retries until this thread owns the item's lock.
                    do
                    {
                        lockTaken = Monitor.TryEnter(cachedItem);
                        if (!lockTaken)
                        {
                            Thread.Sleep(0);
                        }
                    }
                    while (!lockTaken);

                    if (cachedItem.HasExpired())
                    {
                        counter++;
                        cachedItem.WillBeExpired = true;
                    }

                    Monitor.Exit(cachedItem);
                }
                catch(Exception err)
                {
                    // An exception from HasExpired lands here with the lock still held; releasing
                    // it only when this thread holds it avoids SynchronizationLockException, and
                    // the loop moves on to the next item.
                    if (Monitor.IsEntered(cachedItem)) Monitor.Exit(cachedItem);
                    Caches.log.Error("回收器在标记ExpirationItem中的每个失效策略是否达到条件时发生了一个未知错误",err);
                }
            }

            return counter;
        }

        /// <summary>
        /// 删除失效的缓存
        /// </summary>
        /// <param name="liveCacheRepresentation">Hash对象，包含了所有缓存对象</param>
        /// <returns>删除的缓存个数</returns>
        public virtual int SweepExpiredItemsFromCache(Hashtable liveCacheRepresentation)
        {
            int disposedItems = 0;

            foreach (ExpirationItem item in liveCacheRepresentation.Values)
            {
                // Only items flagged in the marking phase and handed to the remove call are
                // counted.
                if (this.RemoveItemFromCache(item)) disposedItems++;
            }

            return disposedItems;
        }

        /// <summary>
        /// 准备清理
        /// </summary>
        public virtual void PrepareForSweep()
        {
        }

        /// <summary>
        /// 当当前回收站中的每个缓存对象失效时，通过相关资源对应的remove方法
        /// 删除对应的缓存资源。
        /// </summary>
        /// <param name="itemToRemove">要删除的缓存对象</param>
        /// <returns>删除成功返回true。否则返回false.</returns>
        private bool RemoveItemFromCache(ExpirationItem itemToRemove)
        {
            bool removed = false;

            bool lockTaken = false;

            do
            {
                lockTaken = Monitor.TryEnter(itemToRemove);
                if (!lockTaken)
                {
                    Thread.Sleep(0);
                }
            }
            while (!lockTaken);

            // Items not flagged during marking are left untouched.
            if (itemToRemove.WillBeExpired)
            {
                try
                {
                    removed = true;
                    this.cacheOperations.RemoveItemFromCache(
                        itemToRemove.Key, CacheItemRemovedReason.Expired);
                }
                catch (Exception err)
                {
                    Caches.log.Error("回收器在发现一个缓存过期后，调用相关的remove方法进行删时候发生了错误。", err);
                }
            }

            // Exceptions from the remove call are caught above, so this Exit is reached after
            // every attempt.
            Monitor.Exit(itemToRemove);

            return removed;
        }
    }
}
