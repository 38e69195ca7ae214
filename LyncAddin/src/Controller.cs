/*
 * A process-wide singleton that builds a LyncBootstrapper, enables it, and forwards restarts,
 * automation commands, URL requests and right-click calls to it. Initialize must run before Enable
 * and before most other members, since they dereference the bootstrapper without a check. Restart
 * sets a flag that the next Initialize copies onto the new bootstrapper as IsReStart. A repeating
 * audit timer forces garbage collection when no call is active. A one-shot timer bounds a
 * self-reposting dispatcher loop that waits for the right-click conversation. The expiry flag is
 * written on the timer thread and read on the UI thread, so both sides go through a shared lock.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Framework;
using System.Timers;
using System.Windows;
using System.Threading;

namespace LyncAddin
{
	/// <summary>
	/// Controls the abstraction framework and the Lync-specific code
	/// </summary>
	public class Controller
	{
		#region Private constants

		private const String LOGTAG = "Controller: ";

		#endregion Private constants

		#region Private fields

		/// <summary>
        /// Audit event timer
        /// </summary>
		private System.Timers.Timer auditTimer = new System.Timers.Timer();
		
		private IBootstrapper myBootstrapper;

		/// <summary>
		/// Set by the timer's Elapsed handler and cleared by ResetRightClickConversationWaitTimer.
		/// Read or write it only while holding rightClickConversationWaitTimerLock.
		/// </summary>
		private bool rightClickConversationWaitTimerHasExpired = false;
		private object rightClickConversationWaitTimerLock = new object();
		private System.Timers.Timer rightClickConversationWaitTimer = new System.Timers.Timer();

		private ILanguageManager myLanguageManager;
		private IPopupManager popupManager;
		/// <summary>
		/// Set by Restart and cleared by the next Initialize, so only the bootstrapper built right
		/// after a restart is marked as a restart.
		/// </summary>
		private bool isBootstrapperRestart;

		private LyncClientManager myClientManager;
		
        /// <summary>
        /// Static instance of controller.
        /// </summary>
        private static Controller controller = new Controller();

		#endregion // Private fields

		#region Public properties

		/// <summary>
		/// Returns the instance of the singleton class
		/// </summary>
		public static Controller Instance
		{
			get { return controller; }
		}

		/// <summary>
		/// The bootstrapper of the current start; null before the first Initialize.
		/// </summary>
		public IBootstrapper Bootstrapper
		{
			get { return myBootstrapper; }
		}

		#endregion // Public properties

		#region Constructor

		/// <summary>
		/// Called only once by the singleton framework.
		/// The constructor sets up the audit timer and the right-click conversation wait timer.
        /// </summary>
		private Controller()
		{
            // To initiate OC garbage collect
            auditTimer.Elapsed +=new ElapsedEventHandler(OnAuditEvent);
            // 900000 ms is 15 minutes. AutoReset keeps its default, so the audit repeats.
            auditTimer.Interval = 900000;
            auditTimer.Enabled = true;

			// Use a timer that can be expired by the right-click watcher thread on its own thread
			// so that it happens immediately without having to wait for a busy blocked UI thread
			this.rightClickConversationWaitTimer.Elapsed += new System.Timers.ElapsedEventHandler(rightClickConversationWaitTimer_Elapsed);
			// The 5000 ms wait is one-shot and disabled here; only the wait loop starts it.
			rightClickConversationWaitTimer.Interval = 5000;
			rightClickConversationWaitTimer.Enabled = false;
			rightClickConversationWaitTimer.AutoReset = false;
		}

		#endregion // Constructor
		
		/// <summary>
        /// Restart the framework
        /// </summary>
		public void Restart()
		{
            Logger.Debug(LOGTAG + "Restart");
            // The flag must be set before Initialize, because Initialize consumes it when it
            // builds the new bootstrapper.
            this.isBootstrapperRestart = true;

			this.Initialize();
			bool enabled = this.Enable();

			// If enabling fails, Enable has already disabled the client manager. Restart then
			// reports the error and ends the process with exit code 0.
			if (!enabled)
			{
				popupManager.ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_RestartDueToError"));

                Logger.UpdateLogFile(LOGTAG + "Restart(): Could not enable");
				Environment.Exit(0);
			}
		}

		/// <summary>
        /// Initialize framework
        /// </summary>
		public void Initialize()
		{
			// Configured functions are loaded before a bootstrapper exists.
			SupportedFunctionsManager.GetConfiguredFunctions();

			// Each call builds a fresh bootstrapper and replaces the previous reference. The
			// language and popup managers are read before its Initialize, so the failure path
			// below can already show a message.
			this.myBootstrapper = new LyncBootstrapper();
			myLanguageManager = myBootstrapper.LanguageManager;
			popupManager = myBootstrapper.PopupManager;

			if (this.isBootstrapperRestart)
			{
				this.myBootstrapper.IsReStart = true;
				this.isBootstrapperRestart = false;
			}

			try
			{
				this.myBootstrapper.Initialize();
			}
			catch (OutOfMemoryException)
			{
				// Out-of-memory is rethrown instead of being treated as an ordinary start-up
				// failure.
				throw;
			}
			catch (Exception exc)
			{
				Logger.Debug(LOGTAG + "Bootstrapper Initialization failed.", exc);

				popupManager.ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_ApplicationShutDown"));

				// On failure, the client manager is disabled before the process exits.
				myClientManager = (LyncClientManager)myBootstrapper.ClientManager;
				myClientManager.Disable();

				Environment.Exit(0);
			}
		}

        /// <summary>
        /// Audit event method to execute GC and so that lync client release any resources in memory
        /// </summary>
        private void OnAuditEvent(object source, ElapsedEventArgs e)
        {
            // Collection is skipped while any conversation is in a call. The logged pair is the
            // generation-0 collection count and the total managed memory, recorded before and
            // after the collection.
            if (!this.myBootstrapper.ConversationManager.IsAnyConversationInaCall())
            {
                Logger.Debug(LOGTAG + "GC Initiate: " + GC.CollectionCount(0) + "  " + GC.GetTotalMemory(false));

                GC.Collect();

                Logger.Debug(LOGTAG + "GC Complete: " + GC.CollectionCount(0) + "  " + GC.GetTotalMemory(false));
            }
            else
            {
                Logger.Debug(LOGTAG + "GC Skipped: " + GC.CollectionCount(0) + "  " + GC.GetTotalMemory(false));
            }
        }

        /// <summary>
        /// Enables the framework
        /// </summary>
        public Boolean Enable()
        {
            Logger.UpdateLogFile(LOGTAG + "Enabling Controller");

            Logger.Enable();

            // The client manager is fetched before the try block, so both failure paths can
            // disable it.
            myClientManager = (LyncClientManager)myBootstrapper.ClientManager;

            try
            {
                Boolean result = myBootstrapper.Enable();

                // A false result and a thrown exception end the same way: an error popup, the
                // client disabled, and false returned to the caller.
                if (!result)
                {
                    popupManager.ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_ApplicationShutDown"));
                    myClientManager.Disable();

                    return false;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception exc)
            {
                Logger.Debug(LOGTAG + "Bootstrapper Enable() failed.", exc);

                popupManager.ShowErrorMsg(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_ApplicationShutDown"));
                myClientManager.Disable();

                return false;
            }

            Logger.UpdateLogFile(LOGTAG + "Enabled Controller");

            return true;
        }

        /// <summary>
        /// Shut down services
        /// </summary>
        public void ShutDownServices()
        {
            this.myBootstrapper.ShutDownServices();
        }

        /// <summary>
		/// Start automation
		/// </summary>
		/// <param name="commandPara"></param>
		public void Automation(String[] commandPara)
		{
			// The parameters are joined with a trailing space each, for the log only; for example,
			// {"call","x"} logs "call x ". The original array is what gets dispatched.
			StringBuilder sb = new StringBuilder();

			foreach (string para in commandPara)
			{
				sb.Append(para).Append(' ');
			}

			Logger.UpdateLogFile(LOGTAG + "Automation " + sb.ToString());

            AutomationManager automationManager = new AutomationManager(myBootstrapper);

            automationManager.InvokeCommand(commandPara);
		}

		/// <summary>
		/// Same logging as Automation, but the command is dispatched through InvokeSettingCommand.
		/// </summary>
		public void SettingAutomation(String[] commandPara)
		{
			StringBuilder sb = new StringBuilder();

			foreach (string para in commandPara)
			{
				sb.Append(para).Append(' ');
			}

            Logger.UpdateLogFile(LOGTAG + "SettingAutomation " + sb.ToString());

            AutomationManager automationManager = new AutomationManager(myBootstrapper);

            automationManager.InvokeSettingCommand(commandPara);
		}

		public void HandleAppAlreadyRunning()
		{
			// Safe to call before Initialize; in that case it only logs.
			if (myBootstrapper != null)
			{
				myBootstrapper.HandleAppAlreadyRunning();
			}
			else
			{
				Logger.UpdateLogFile(LOGTAG + "Bootstrapper not initialized");
			}
		}

		public void DisableApplicationAndRestart() 
		{
			Logger.Debug(LOGTAG + "Bootstrapper DisableApplicationAndRestart().");

			// The restart happens only if disabling succeeds. The 5-second sleep blocks the
			// calling thread before Restart runs.
			if (myBootstrapper.Disable())
			{
				Thread.Sleep(5000);

				Restart();
			}
		}

		/// <summary>
		/// Records the callee contact info first; each pass of the loop then looks for a
		/// conversation matching it.
		/// </summary>
		public void WaitForRightClickConversationCreation(string calleeString, bool bVideo)
		{
			((LyncAddinConversationManager)this.myBootstrapper.ConversationManager).GetContactInfo(AddinURI.ParseCalleeString(calleeString));
			this.WaitForRightClickConversationCreationLoop(bVideo);
		}

		public void WaitForRightClickConversationCreationLoop(bool bVideo)
		{
			IConversation con = ((LyncAddinConversationManager)this.myBootstrapper.ConversationManager).GetConversationFromContactInfo();

			// If the call record window is open,  do not create a new conversation;  use the existing one
			if (con != null)
			{
				if (((LyncAddinConversationManager)this.myBootstrapper.ConversationManager).IsRightClickConversationCreated()
					|| con.State != "idle"
					|| con.State != "disconnected")
				{
					Logger.Debug(LOGTAG + "WaitForRightClickConversationCreation - right click make call");

					// While a device switch is in progress, the conversation handles the switch
					// instead of a call being placed.
					if (this.myBootstrapper.PreferredDeviceManager.SwitchModeInProgress)
					{
						con.HandleSwitchingMode();
					}
					else
					{
						this.PerformMakeRightClickCall(con, bVideo);
					}

					// Once the call is handled, the timer is stopped and the expiry flag cleared
					// under the lock, so the next right-click attempt starts with a fresh 5-second
					// window.
					bool wasLockTaken = false;
					try
					{
						Monitor.Enter(this.rightClickConversationWaitTimerLock, ref wasLockTaken);

						this.ResetRightClickConversationWaitTimer();
					}
					finally
					{
						if (wasLockTaken)
						{
							Monitor.Exit(this.rightClickConversationWaitTimerLock);
						}
					}

					return;
				}
			}

			// Only the first pass starts the timer; later passes find it already enabled.
			if (!this.rightClickConversationWaitTimer.Enabled)
			{
				this.rightClickConversationWaitTimer.Start();
			}

			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.rightClickConversationWaitTimerLock, ref lockTaken);

				// Continue looping only if we haven't timed out waiting for the conversation in the right-click watcher thread;  this
				// timer can get ahead of our waiting on the UI thread due to the UI thread not returning right away 
				if (!this.rightClickConversationWaitTimerHasExpired)
				{
					// Instead of spinning, the loop reposts itself at Send priority so the
					// dispatcher keeps running between passes. Each pass queries the conversation
					// again.
					System.Windows.Application.Current.Dispatcher.BeginInvoke((System.Action) (() =>
						{ this.WaitForRightClickConversationCreationLoop(bVideo); }),
						System.Windows.Threading.DispatcherPriority.Send);
				}
				else
				{
					// After expiry, the reset clears the flag and no further pass is queued, which
					// ends this attempt.
					this.ResetRightClickConversationWaitTimer();

					Logger.Debug(LOGTAG + "Waited until the right-click conversation timer expired - giving up on this makeCall attempt...");
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.rightClickConversationWaitTimerLock);
				}
			}
		}

		private void PerformMakeRightClickCall(IConversation con, bool bVideo) 
		{
			// A failure to keep the window open is only logged; the call is still placed.
			if (!con.KeepConversationWindowOpen())
			{
				Logger.Debug(LOGTAG + "Unable to halt keep alive timer for existing conversation window");
			}

			if (bVideo)
			{
				this.myBootstrapper.ConversationManager.MakeVideoCall(con);
			}
			else
			{
				this.myBootstrapper.ConversationManager.MakeCall(con);
			}
		}

		/// <summary>
		/// Runs on a timer thread, not the UI thread, so expiry is recorded even while the UI
		/// thread is blocked.
		/// </summary>
		private void rightClickConversationWaitTimer_Elapsed(object source, ElapsedEventArgs e)
		{
			bool wasLockTaken = false;
			try
			{
				Monitor.Enter(this.rightClickConversationWaitTimerLock, ref wasLockTaken);

				this.rightClickConversationWaitTimerHasExpired = true;
			}
			finally
			{
				if (wasLockTaken)
				{
					Monitor.Exit(this.rightClickConversationWaitTimerLock);
				}
			}
		}

		/// <summary>
		/// Callers hold rightClickConversationWaitTimerLock. Stopping before clearing the flag
		/// keeps a pending Elapsed from belonging to the next attempt.
		/// </summary>
		private void ResetRightClickConversationWaitTimer()
		{
			if (this.rightClickConversationWaitTimer.Enabled)
			{
				this.rightClickConversationWaitTimer.Stop();
			}

			this.rightClickConversationWaitTimerHasExpired = false;
		}

		public void LaunchOnlineHelp()
		{
			OnlineHelp.LaunchHelp(this.myBootstrapper);
		}

		public bool IsSupportedURL(string url)
		{
			// Returns false before Initialize instead of throwing.
			if (myBootstrapper != null)
			{
				return myBootstrapper.ExtRequestManager.IsSupportedURL(url);
			}

			Logger.Debug(LOGTAG + "Controller not initialized");
			return false;
		}

		public void HandleURL(string url)
		{
			// Unlike IsSupportedURL, there is no null check, so Initialize must have run first.
			myBootstrapper.ExtRequestManager.HandleURL(url);
		}

	} // end public class Controller
} // end namespace LyncAddin
