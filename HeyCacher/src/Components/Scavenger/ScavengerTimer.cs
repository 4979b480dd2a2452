/*
 * Starts a repeating System.Timers.Timer that invokes the given handler once every poll cycle.
 */
using System.Timers;

namespace HeyCacher.Components.Scavenger
{
    /// <summary>
    /// 清道夫定时器：每隔指定秒数触发一次回调
    /// </summary>
    public class ScavengerTimer
    {
        private Timer pollTimer;

        public void StartPolling(ElapsedEventHandler callbackMethod, int pollCycleInSeconds)
        {
            // Seconds become milliseconds, so 60 gives 60000. Zero or a negative value makes the
            // Timer constructor throw.
            pollTimer = new Timer(pollCycleInSeconds * 1000);
            pollTimer.Elapsed += callbackMethod;
            pollTimer.AutoReset = true;
            pollTimer.Start();
        }
    }
}
