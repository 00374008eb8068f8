using System.Collections.Generic;
using System.Threading;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;

namespace IxroVex
{
    /// <summary>
    /// Sends broadcast stream notifications (connection, tag change, track cut results) to the
    /// server one after the other on its own background thread, in the order they were queued,
    /// so ripping threads never wait on the network. Stop ends the thread; notifications queued
    /// after that are dropped.
    /// </summary>
    public class BroadcastAPINotificationThread
    {
        private readonly Queue<TormeraServerBaseAPI> queue = new Queue<TormeraServerBaseAPI>();
        private readonly object sync = new object();
        private Thread thread;
        private bool stopped;

        public void Notify(TormeraServerBaseAPI request)
        {
            if (request == null)
            {
                return;
            }
            lock (sync)
            {
                if (stopped)
                {
                    return;
                }
                queue.Enqueue(request);
                if (thread == null)
                {
                    thread = new Thread(threadFunc);
                    thread.IsBackground = true;
                    thread.Name = "BroadcastAPINotificationThread";
                    thread.Start();
                }
                Monitor.Pulse(sync);
            }
        }

        /// <summary>
        /// Stops the thread after the request being sent; the rest of the queue is dropped.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                queue.Clear();
                Monitor.Pulse(sync);
            }
        }

        private void threadFunc()
        {
            while (true)
            {
                TormeraServerBaseAPI request;
                lock (sync)
                {
                    while (!stopped && queue.Count == 0)
                    {
                        Monitor.Wait(sync);
                    }
                    if (stopped)
                    {
                        return;
                    }
                    request = queue.Dequeue();
                }
                try
                {
                    request.Request();
                }
                catch (System.Exception ex)
                {
                    Logger.qaBroadcastStreamLog.Error("BroadcastAPINotificationThread: request failed: " + ex.Message);
                }
            }
        }
    }
}
