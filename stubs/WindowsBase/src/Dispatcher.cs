// Stands in for WPF's WindowsBase where WPF is missing (Mono, in the tests): Mono's own WindowsBase
// lacks Dispatcher.Invoke(Action, DispatcherPriority), and a method that names it can't be compiled
// there at all. Only the dispatcher names the program's non-UI classes use; a call runs the
// delegate on the calling thread.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Threading
{
    public enum DispatcherPriority { ApplicationIdle = 2, Normal = 9, Send = 10 }

    public class DispatcherOperation { }

    public class Dispatcher
    {
        public void Invoke(Action callback, DispatcherPriority priority)
        {
            callback();
        }

        public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args)
        {
            method.DynamicInvoke(args);
            return new DispatcherOperation();
        }
    }

    public class DispatcherObject
    {
        public Dispatcher Dispatcher { get { return null; } }
    }
}
