/*
 * Starts the program through the Visual Basic single-instance application model. Main builds a
 * SingleInstanceManager and runs it with the command-line arguments. In the first process,
 * OnStartup creates a SingleInstanceApplication, hooks its dispatcher unhandled-exception event
 * and blocks inside its Run loop. Later launches are routed by the base class to
 * OnStartupNextInstance, which forwards their arguments to the running app's processCommand. The
 * two exception types carry the source of a shutdown request in their messages.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using Framework;

namespace LyncAddin
{
    public class DeadBeefException : Exception
    {
        /// <summary>
        /// Source text appended to the message, so "tray" yields "Shutdown requested via tray".
        /// </summary>
        private string from;
        public DeadBeefException(string from)
        {
            this.from = from;
        }

        public override string Message
        {
            get { return "Shutdown requested via " + from; }
        }
    }

    public class ForcedShutdownException : Exception
    {
        /// <summary>
        /// Source text appended after "Forced shutdown requested via " in Message.
        /// </summary>
        private string from;
        public ForcedShutdownException(string from)
        {
            this.from = from;
        }

        public override string Message
        {
            get { return "Forced shutdown requested via " + from; }
        }
    }

    public class EntryPoint
    {
        private EntryPoint() { }

        // This is equivalent to main()
        [STAThread]
        public static void Main(string[] args)
        {
            // Initialize and run the single instance manager
            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }
    }

    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        SingleInstanceApplication app;

        public SingleInstanceManager()
        {
            // With this set, a second launch does not run OnStartup again; the base class raises
            // OnStartupNextInstance in the first process instead.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            try
            {
                app = new SingleInstanceApplication();
                // Attached before Run so dispatcher exceptions raised anywhere in the message loop
                // reach the handler.
                app.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);
                app.Run();
            }
            catch (System.Exception ex)
            {
                Logger.Debug("Caught an unhandled exception during app.Run(): " + ex.Message, ex);
                // Rethrown after logging so the failure still ends startup with its original
                // stack.
                throw;
            }
            // Reached only after app.Run returns; false tells the base class not to continue its
            // own startup and run loop.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // First, we need to call the base method so the new
            // instance isn't activated.
            base.OnStartupNextInstance(eventArgs);
            // The command line arrives as a read-only collection, so it is copied into a string
            // array, the type processCommand takes.
            string[] cla = new string[eventArgs.CommandLine.Count]; 
            eventArgs.CommandLine.CopyTo(cla, 0);
            app.processCommand(cla);
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Empty when there is no inner exception, so the log line never dereferences null.
            string innerStackTrace = (e.Exception.InnerException != null) ? e.Exception.InnerException.StackTrace : "";
            Logger.UpdateLogFile("Caught a Dispatcher unhandled exception during app.Run(): " + e.Exception.Message + "\r\n" + e.Exception.StackTrace + "\r\n" + innerStackTrace);

            // Only Win32Exception is marked handled so the app keeps running; any other exception
            // stays unhandled, leaves app.Run and is logged and rethrown by OnStartup.
            if (e.Exception is System.ComponentModel.Win32Exception)
            {
                e.Handled = true;
                Logger.UpdateLogFile("Attempting to allow the Addin to remain active, setting exception to handled.");
            }
        }
    }
}
