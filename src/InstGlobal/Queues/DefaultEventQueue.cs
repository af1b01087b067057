/*
 * Runs queued actions one at a time, in the order they were added, on a single named background
 * thread started by the constructor. A failing action is logged and the loop carries on with the
 * next one.
 */
namespace InstGlobal.Queues
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    using InstInterface;

    public class DefaultEventQueue
    {
        private readonly BlockingCollection<Action> actions;

        public DefaultEventQueue(string name, int capacity)
        {
            this.actions = new BlockingCollection<Action>(capacity);
            new Thread(this.Run) { Name = name, IsBackground = true }.Start();
        }

        public void Enqueue(Action action)
        {
            // Blocks the caller while the queue already holds capacity items.
            this.actions.Add(action);
        }

        private void Run()
        {
            foreach (var action in this.actions.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.Write("队列操作出错", e);
                }
            }
        }
    }
}
