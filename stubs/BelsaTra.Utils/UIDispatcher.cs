// Replaces BelsaTra.Utils.UIDispatcher of the maker's BelsaTra.Utils library: runs actions on the WPF UI thread.
// Dispatcher is the WPF application's dispatcher (or the one set by the start code); without a WPF application
// (tests, tools) a dispatcher thread of its own is started. BeginInvoke queues the action and returns a Task
// that completes when the action has run, so it can be awaited; Invoke runs it synchronously.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BelsaTra.Utils
{
    public static class UIDispatcher
    {
        private static readonly object sync = new object();
        private static Dispatcher explicitDispatcher;
        private static Dispatcher ownDispatcher;
        private static bool noWpf;

        /// <summary>
        /// The UI thread's dispatcher: the one set by the start code, else the running WPF application's, else
        /// (no WPF application: tests, tools) the one of a background dispatcher thread started on first use.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get
            {
                lock (sync)
                {
                    if (explicitDispatcher != null && !explicitDispatcher.HasShutdownStarted)
                        return explicitDispatcher;
                    var app = FindApplicationDispatcher();
                    if (app != null)
                        return app;
                    if (ownDispatcher == null || ownDispatcher.HasShutdownStarted)
                        ownDispatcher = StartOwnDispatcherThread();
                    return ownDispatcher;
                }
            }
            set
            {
                lock (sync)
                {
                    explicitDispatcher = value;
                }
            }
        }

        /// <summary>Queues the action on the UI thread; the task completes (or faults) once it has run.</summary>
        public static Task BeginInvoke(Action action)
        {
            return BeginInvoke(action, DispatcherPriority.Normal);
        }

        public static Task BeginInvoke(Action action, DispatcherPriority priority)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            var tcs = new TaskCompletionSource<bool>();
            Dispatcher.BeginInvoke(priority, new Action(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, "UIDispatcher: action failed: " + ex);
                    tcs.TrySetException(ex);
                }
            }));
            return tcs.Task;
        }

        /// <summary>Runs the action at once when already on the UI thread, otherwise queues it.</summary>
        public static Task BeginInvokeIfNecessary(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (Dispatcher.CheckAccess())
            {
                action();
                return Task.FromResult(true);
            }
            return BeginInvoke(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it (its exception is rethrown here).</summary>
        public static void Invoke(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            Invoke<bool>(() => { action(); return true; });
        }

        /// <summary>Runs the function on the UI thread, waits for it and returns its result.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (func == null)
                throw new ArgumentNullException("func");
            var d = Dispatcher;
            if (d.CheckAccess())
                return func();
            // queued and waited for by hand: works with the Dispatcher of Mono's WindowsBase too
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                d.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.WaitOne();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        private static Dispatcher FindApplicationDispatcher()
        {
            if (noWpf)
                return null;
            try
            {
                return ApplicationDispatcher();
            }
            catch (Exception)
            {
                // PresentationFramework is not there (Mono): no WPF application
                noWpf = true;
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher()
        {
            var app = System.Windows.Application.Current;
            return app != null ? app.Dispatcher : null;
        }

        private static Dispatcher StartOwnDispatcherThread()
        {
            Dispatcher result = null;
            using (var ready = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    result = Dispatcher.CurrentDispatcher;
                    SynchronizationContext.SetSynchronizationContext(new OwnThreadContext(result));
                    ready.Set();
                    // An action that throws is logged and the thread goes on (Mono has no UnhandledException event).
                    for (bool done = false; !done; )
                    {
                        try { Dispatcher.PushFrame(new DispatcherFrame()); done = true; }
                        catch (Exception ex) { Logger.Instance().WriteLog(LogLevels.logERROR, "UIDispatcher: action failed: " + ex); }
                    }
                });
                thread.Name = "UIDispatcher";
                thread.IsBackground = true;
                try { thread.SetApartmentState(ApartmentState.STA); } catch (Exception) { }
                thread.Start();
                ready.WaitOne();
            }
            return result;
        }

        /// <summary>
        /// Brings the continuations of async code started on the own dispatcher thread back to it, as WPF's dispatcher
        /// context does on the UI thread (Mono's WindowsBase does not implement DispatcherSynchronizationContext).
        /// </summary>
        private class OwnThreadContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            public OwnThreadContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => callback(state)));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
