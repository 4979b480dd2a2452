/*
 * Queue message that, when run, calls DoExpirationTimeoutExpired on the BackgroundScheduler it was
 * constructed with.
 */
namespace HeyCacher.Components.Scavenger
{
    /// <summary>
    /// 表示队列中的操作
    /// </summary>
    internal class ExpirationTimeoutExpiredMsg : IQueueMessage
    {
        BackgroundScheduler callback;
        public ExpirationTimeoutExpiredMsg(BackgroundScheduler callback)
        {
            this.callback = callback;
        }
        public void Run()
        {
            callback.DoExpirationTimeoutExpired();
        }
    }
}
