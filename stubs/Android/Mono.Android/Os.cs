// Stand-in for Mono.Android's Android.OS namespace: the main looper (a thread with a SynchronizationContext,
// so async continuations come back to it), Handler, Build, Bundle, CancellationSignal, Process.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.StandIn;

namespace Android.OS
{
    /// <summary>
    /// Runs the main thread as a blocking queue of actions and installs a SynchronizationContext so
    /// that awaits begun on that thread resume there. Handlers and delayed posts feed that queue.
    /// An exception from any action goes to Phone.Crash while the loop keeps running.
    /// </summary>
    public sealed class Looper
    {
        [ThreadStatic]
        private static Looper s_myLooper;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        public static Looper MainLooper { get; private set; }

        public static Looper MyLooper() => s_myLooper;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>Makes the calling thread the main thread; Loop then runs its queue.</summary>
        public static void PrepareMainLooper()
        {
            s_myLooper = MainLooper = new Looper { _thread = Thread.CurrentThread };
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
        }

        public static void Loop()
        {
            foreach (var action in s_myLooper._queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // The loop goes on after a crash here, where Android ends the app's process.
                    Phone.Crash(ex);
                }
            }
        }

        internal void Post(Action action) => _queue.Add(action);

        internal void PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
            {
                Post(action);
                return;
            }
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                Post(action);
            });
            timer.Change(delayMillis, Timeout.Infinite);
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.PostDelayed(action, delayMillis);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public class CancellationSignal : Java.Lang.Object
    {
        internal event Action Canceled;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
                return;
            IsCanceled = true;
            Canceled?.Invoke();
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// Always 10123 here, where Android gives the app's own uid.
        /// </summary>
        public static int MyUid() => 10123;
    }
}
