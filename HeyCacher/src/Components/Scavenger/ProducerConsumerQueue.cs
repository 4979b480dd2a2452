using System.Collections;
using System.Threading;

namespace HeyCacher.Components.Scavenger
{
    public class ProducerConsumerQueue
    {
        public int Count
        {
            get { return this.queue.Count; }
        }

        public object Dequeue()
        {
            lock (this.lockObject)
            {
                // Wait until there is an item in the queue
                while (this.queue.Count == 0)
                {
                    // If the wait is interrupted, return null
                    if (this.WaitUntilInterrupted())
                    {
                        return null;
                    }
                }

                // Pop an item off the queue and return it
                return this.queue.Dequeue();
            }
        }

        public void Enqueue(object queueItem)
        {
            lock (this.lockObject)
            {
                // Add the item to the queue, and pulse the monitor
                // to wake up any thread blocked in Monitor.Wait()
                this.queue.Enqueue(queueItem);
                Monitor.Pulse(this.lockObject);
            }
        }

        private bool WaitUntilInterrupted()
        {
            try
            {
                Monitor.Wait(this.lockObject);
            }
            catch (ThreadInterruptedException)
            {
                // Monitor.Wait() was interrupted from a Thread.Interrupt
                // call made by the thread wrapper
                return true;
            }

            return false;
        }


        private object lockObject = new object();
        private Queue queue = new Queue();
    }
}
