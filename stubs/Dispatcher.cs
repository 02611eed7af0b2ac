// Stand-in for WPF's System.Windows.Threading.Dispatcher (WindowsBase), of which the project calls
// only CurrentDispatcher and Invoke(Action). Mono's WindowsBase has no Invoke(Action) and throws
// from Invoke(Delegate, object[]), so LiteDBUpdateService's continuation never finished there.
// There is no message loop here: Invoke runs the action at once on the calling thread.
using System;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private static readonly Dispatcher Instance = new Dispatcher();

        public static Dispatcher CurrentDispatcher
        {
            get { return Instance; }
        }

        public void Invoke(Action callback)
        {
            callback();
        }
    }
}
