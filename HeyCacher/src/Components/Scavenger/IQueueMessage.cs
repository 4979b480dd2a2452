/*
 * One unit of work that the scheduler's reader thread runs by calling Run.
 */
namespace HeyCacher.Components.Scavenger
{
    /// <summary>
    /// 后台队列中的一个操作
    /// </summary>
    public interface IQueueMessage
    {
        void Run();
    }
}
