// Stand-in for Mono.Android's Java.* and Android.Runtime namespaces (the Java side of the phone): only
// what the app's Android code uses. Executors run on .NET threads, the main executor on the main looper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.StandIn;

namespace Java.Lang
{
    /// <summary>
    /// Supplies the Java-side base types and exceptions, a Runnable over a delegate, and a
    /// single-thread executor that chains each command onto the task of the one before. It also
    /// holds the unhandled-exception event, which is raised before a crash is recorded, and a
    /// read-only list wrapper.
    /// </summary>
    public class Object : IDisposable
    {
        /// <summary>
        /// Dispose does nothing here, where in Mono.Android it releases the Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action action)
        {
            _action = action;
        }

        public void Run() => _action();
    }
}

namespace Java.IO
{
    public class FileNotFoundException : Java.Lang.Exception
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    internal static class Placeholder
    {
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }

    public interface IExecutorService : IExecutor
    {
    }

    public interface IFuture
    {
        Java.Lang.Object Get();
    }

    public static class Executors
    {
        public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();

        /// <summary>Runs its commands one after another on a pool thread.</summary>
        private class SingleThreadExecutor : Java.Lang.Object, IExecutorService
        {
            private Task _last = Task.CompletedTask;

            public void Execute(Java.Lang.IRunnable command)
            {
                lock (this)
                {
                    _last = _last.ContinueWith(_ => command.Run(), TaskScheduler.Default);
                }
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception)
        {
            Exception = exception;
        }

        public System.Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that nothing caught on the main looper, before the app is stopped.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(System.Exception ex)
        {
            var args = new RaiseThrowableEventArgs(ex);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>A java.util.List as it reaches C#.</summary>
    public class JavaList : Java.Lang.Object, IEnumerable
    {
        private readonly List<object> _items;

        public JavaList(IEnumerable<object> items)
        {
            _items = new List<object>(items);
        }

        public int Count => _items.Count;

        public object this[int index] => _items[index];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
