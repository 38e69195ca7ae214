using System;
using System.Windows;
using System.Windows.Threading;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The WPF application of the add-in, run once by SingleInstanceManager. On startup it makes
    /// the main window and starts the Controller; a later launch hands its command line over
    /// through processCommand. The program stops when the bootstrapper asks for it
    /// (ApplicationNeedStop): onShutdownCheckTimer then throws a DeadBeefException, or a
    /// ForcedShutdownException when the OneX engine has to stop as well, and the exception ends the
    /// add-in.
    /// </summary>
    public class SingleInstanceApplication : Application
    {
        private const string LOGTAG = "SingleInstanceApplication: ";

        private DispatcherTimer shutdownCheckTimer;

        public SingleInstanceApplication()
        {
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(SingleInstanceApplication_DispatcherUnhandledException);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.UpdateLogFile(LOGTAG + "Starting");

            // The window is never shown: it is the owner of the add-in's message boxes.
            this.MainWindow = new MainWindow();

            // While a wait loop of the bootstrapper holds the UI thread, it makes this check itself.
            shutdownCheckTimer = new DispatcherTimer();
            shutdownCheckTimer.Interval = TimeSpan.FromSeconds(1);
            shutdownCheckTimer.Tick += new EventHandler(onShutdownCheckTimer);
            shutdownCheckTimer.Start();

            Controller.Instance.Initialize();
            if (!Controller.Instance.Enable())
            {
                // Controller.Enable has told the user already.
                Controller.Instance.Bootstrapper.ShutdownAddinAndExit();
            }

            if (e.Args.Length > 0)
            {
                processCommand(e.Args);
            }
        }

        /// <summary>
        /// Ends the add-in when the bootstrapper asks it to stop.
        /// </summary>
        public static void onShutdownCheckTimer(object sender, EventArgs e)
        {
            IBootstrapper bootstrapper = Controller.Instance.Bootstrapper;
            if (bootstrapper != null && bootstrapper.ApplicationNeedStop)
            {
                if (bootstrapper.OneXEnginNeedStop)
                {
                    throw new ForcedShutdownException("onShutdownCheckTimer");
                }
                throw new DeadBeefException("onShutdownCheckTimer");
            }
        }

        private void SingleInstanceApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is DeadBeefException || e.Exception is ForcedShutdownException)
            {
                e.Handled = true;
                Logger.UpdateLogFile(LOGTAG + e.Exception.Message);
                shutdownCheckTimer.Stop();
                // Closes the main window, stops the OneX engine when it has to, and ends the process.
                Controller.Instance.Bootstrapper.ShutdownAddinAndExit();
            }
        }

        /// <summary>
        /// A command line handed over by a later launch; its first word says what to do:
        /// a URL that the external request manager supports (Controller.HandleURL);
        /// /automation command [argument] and /settingautomation command [argument] (test automation);
        /// /makecall contacts and /makevideocall contacts (the call items of a Lync contact's menu;
        /// contacts are the contact URIs, separated by commas);
        /// /contactcard contacts; /help.
        /// Without a known command the user is told that the add-in already runs.
        /// </summary>
        public void processCommand(string[] args)
        {
            Logger.UpdateLogFile(LOGTAG + "processCommand " + String.Join(" ", args));
            // A later launch hands its command line over on another thread.
            this.Dispatcher.BeginInvoke(new Action(() => RunCommand(args)));
        }

        private void RunCommand(string[] args)
        {
            try
            {
                string command = (args.Length > 0) ? args[0] : string.Empty;
                if (Controller.Instance.IsSupportedURL(command))
                {
                    Controller.Instance.HandleURL(command);
                    return;
                }
                switch (command.ToLowerInvariant())
                {
                    case "/automation":
                        Controller.Instance.Automation(args);
                        break;
                    case "/settingautomation":
                        Controller.Instance.SettingAutomation(args);
                        break;
                    case "/makecall":
                        Controller.Instance.WaitForRightClickConversationCreation(Callees(args), false);
                        break;
                    case "/makevideocall":
                        Controller.Instance.WaitForRightClickConversationCreation(Callees(args), true);
                        break;
                    case "/contactcard":
                        ((AddinContactManager)Controller.Instance.Bootstrapper.ContactManager).ShowContactCard(AddinURI.ParseCalleeString(Callees(args)));
                        break;
                    case "/help":
                        Controller.Instance.LaunchOnlineHelp();
                        break;
                    default:
                        Controller.Instance.HandleAppAlreadyRunning();
                        break;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Debug(LOGTAG + "Command " + String.Join(" ", args) + " failed.", ex);
            }
        }

        /// <summary>
        /// The arguments after the command, as one comma-separated callee list.
        /// </summary>
        private static string Callees(string[] args)
        {
            return (args.Length > 1) ? String.Join(",", args, 1, args.Length - 1) : string.Empty;
        }
    }
}
