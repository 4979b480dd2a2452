/*
 * Runs expiration work on one background thread. A timer callback only enqueues a message, and a
 * reader loop dequeues messages and runs them one at a time, so expirations never overlap. Nothing
 * queued runs until Start has been called.
 */
using System;
using System.Threading;
using System.Timers;

namespace HeyCacher.Components.Scavenger
{
    /// <summary>
    /// 后台调度器：在一个后台线程上依次执行队列中的操作，定时器到期时把清理任务放入队列
    /// </summary>
    public class BackgroundScheduler
    {
        private ExpirationTask expirationTask;
        private ProducerConsumerQueue inputQueue = new ProducerConsumerQueue();
        private Thread inputQueueThread;

        public BackgroundScheduler(ExpirationTask expirationTask)
        {
            this.expirationTask = expirationTask;
        }

        /// <summary>
        /// 启动后台线程
        /// </summary>
        public void Start()
        {
            inputQueueThread = new Thread(new ThreadStart(QueueReader));
            // A background thread does not keep the process alive at shutdown.
            inputQueueThread.IsBackground = true;
            inputQueueThread.Start();
        }

        /// <summary>
        /// 定时器回调：把一次清理放入队列
        /// </summary>
        public void ExpirationTimeoutExpired(object sender, ElapsedEventArgs e)
        {
            // This runs on a timer thread. It only queues a message carrying this scheduler and
            // leaves the work to the reader thread.
            inputQueue.Enqueue(new ExpirationTimeoutExpiredMsg(this));
        }

        /// <summary>
        /// 执行一次清理
        /// </summary>
        public void DoExpirationTimeoutExpired()
        {
            expirationTask.DoExpirations();
        }

        private void QueueReader()
        {
            while (true)
            {
                IQueueMessage msg = inputQueue.Dequeue() as IQueueMessage;
                // A null item, or one that is not an IQueueMessage, ends the loop and the thread.
                if (msg == null) break;
                try
                {
                    msg.Run();
                }
                catch (Exception err)
                {
                    // Errors are logged and the loop continues, so one failed run does not stop
                    // later expirations.
                    Caches.log.Error("后台清理缓存时发生错误", err);
                }
            }
        }
    }
}
