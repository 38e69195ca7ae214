/*
 * Manages the external engine process (onexcengine) and checks for the GUI process (onexcui).
 * Initialize records this process's session id and configures the shared Process object.
 * StartOneXEngine then kills any engine already running in the same session, waits until no engine
 * remains, and starts a new one, setting oneXProcessStartedByMe, which proc_Exited clears. Process
 * lookups scan every process by name, and the Process objects they return stay open until the
 * caller disposes them. HandleOneXEngineForcedOut raises OneXForcedOutEvent, then on the WPF
 * dispatcher offers a mode switch based on the active and configured provider types, or falls back
 * to single mode.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Framework;

namespace OneXSparkXMLProvider
{
    public class OneXProcessManager
    {
        private const string LOGTAG = "OneXProcessManager: ";
        private Process proc = new Process();

        /// <summary>
        /// Cuts at the first '.', giving "onexcengine". Process.ProcessName carries no extension,
        /// so the name is compared without ".exe".
        /// </summary>
        private String onexEngineProcessName = "onexcengine.exe".Remove("onexcengine.exe".IndexOf('.'));
        private String onexGUIProcessName = "onexcui.exe".Remove("onexcui.exe".IndexOf('.'));

        private IConfigurationDataManager myConfigurationDataManager;
        private IPopupManager myPopupManager;
        private ILanguageManager myLanguageManager;
        private IUserOptionsPaneManager myUserOptionsPaneManager;

        /// <summary>
        /// Failure_OneXProcess means an engine process could not be killed: it runs in another
        /// session, or accessing it raised Win32Exception.
        /// </summary>
        public enum ReturnCode
        {
            Success = 0,
            Failure = 1,
            Failure_OneXProcess = 2
        }

        /// <summary>
        /// Set true only after a successful Start. It is cleared by proc_Exited, by start failures,
        /// by Disabled and by KillStaledEngineProcess.
        /// </summary>
        private bool oneXProcessStartedByMe = false;

        public delegate void OneXForcedOutEventManager(object sender, EventArgs args);
        public event OneXForcedOutEventManager OneXForcedOutEvent;
        /// <summary>
        /// Windows session of this application. An engine process with a different SessionId is
        /// treated as another user's and is never killed by StartOneXEngine.
        /// </summary>
        private int mySessionId;

        public OneXProcessManager(IBootstrapper myBootstrapper)
        {
            myConfigurationDataManager = myBootstrapper.ConfigurationDataManager;
            myPopupManager = myBootstrapper.PopupManager;
            myLanguageManager = myBootstrapper.LanguageManager;
            myUserOptionsPaneManager = myBootstrapper.UserOptionsPaneManager;
        }

        /// <summary>
        /// Must run before StartOneXEngine, because ConfigureOneXProcess is what sets the
        /// executable path and arguments on proc.
        /// </summary>
        public void Initialize()
        {
            using (Process currentProcess = System.Diagnostics.Process.GetCurrentProcess())
            {
                mySessionId = currentProcess.SessionId;
                currentProcess.Close();
            }
            ConfigureOneXProcess();
        }

        public ReturnCode StartOneXEngine()
        {
            try
            {
                // If any engine belongs to another session, the method returns here and no new
                // engine is started.
                ReturnCode ret = KillOurStaledOneXEngine();
                if (ret != ReturnCode.Success)
                {
                    return ret;
                }
                // Kill only requests termination, so this loop polls every 50 ms and returns only
                // when a scan finds no engine process at all.
                while (NumberOfOneXCEngineProcess() > 0)
                {
                    System.Threading.Thread.Sleep(50);
                }
                if (!proc.Start())
                {
                    this.oneXProcessStartedByMe = false;
                    return ReturnCode.Failure;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.UpdateLogFile("Error: " + myConfigurationDataManager.OneXEnginePath + " start command failed: " + e.Message);
                this.proc.Close();
                this.oneXProcessStartedByMe = false;
                return ReturnCode.Failure;
            }
            this.oneXProcessStartedByMe = true;
            return ReturnCode.Success;
        }

        /// <summary>
        /// Visits every engine process, killing those in this session that are still running and
        /// disposing each one in the finally block. Example: if one engine is in this session and
        /// one is in another, the first is killed and the result is Failure_OneXProcess.
        /// </summary>
        private ReturnCode KillOurStaledOneXEngine()
        {
            ArrayList list = GetOneXCEngineProcess();
            ReturnCode ret = ReturnCode.Success;
            if (list != null && list.Count > 0)
            {
                // there is some one-X engine process existing, let's check where them come from
                foreach (Process engineP in list)
                {
                    //check session id.
                    try
                    {
                        if (engineP.SessionId == this.mySessionId)
                        {
                            if (!engineP.HasExited)
                            {
                                Logger.Debug(LOGTAG + "KillOurStaledOneXEngine: " + "this one-X engine process belongs to us (PID=" + engineP.Id + ") and we are killing it.");
                                engineP.Kill();
                            }
                        }
                        else
                        {
                            Logger.Debug(LOGTAG + "KillOurStaledOneXEngine: " + "this one-X engine process does NOT belong to us (PID=" + engineP.Id + ") and we can't kill it.");
                            ret = ReturnCode.Failure_OneXProcess; //no Access to other user's process
                        }
                    }
                    catch (System.ComponentModel.Win32Exception we)
                    {
                        Logger.Debug(LOGTAG + "KillOurStaledOneXEngine error " + we.Message);
                        ret = ReturnCode.Failure_OneXProcess; //no Access to other user's process
                    }
                    finally
                    {
                        engineP.Dispose();
                    }

                }
            }
            list.Clear();
            return ret;

        }

        /// <summary>
        /// Returns true only when no GUI process is found. Any lookup error makes it return false,
        /// so no engine is started.
        /// </summary>
        public Boolean ShouldStartOneXEngine()
        {
            try
            {
                return (!IsOneXGUIProcessExisting());
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Error: ShouldStartOneXEngine failed " + e.Message, e);
                this.proc.Close();
                return false;
            }
        }

        private void ConfigureOneXProcess()
        {
            // EnableRaisingEvents is required for Exited to fire, and proc_Exited relies on it to
            // clear oneXProcessStartedByMe.
            proc.EnableRaisingEvents = true;
            // With UseShellExecute false, FileName is run directly as an executable instead of
            // being opened through the shell.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = false;
            proc.StartInfo.RedirectStandardError = false;
            proc.StartInfo.FileName = myConfigurationDataManager.OneXEnginePath;
            proc.StartInfo.Arguments = "/signalprotocol=1 /disableautologin";
            proc.Exited += new EventHandler(proc_Exited);
        }

        /// <summary>
        /// Disposes each GUI Process it finds and reports only whether at least one was found.
        /// </summary>
        public Boolean IsOneXGUIProcessExisting()
        {
            ArrayList list = GetOneXCGuiProcess();
            if (list.Count > 0)
            {
                foreach (Process p in list)
                {
                    p.Dispose();
                }
                list.Clear();
                return true;
            }
            else
            {
                list.Clear();
                return false;
            }

        }

        /// <summary>
        /// Counts the engine processes and disposes them, so the wait loop in StartOneXEngine
        /// leaves no handles open.
        /// </summary>
        private int NumberOfOneXCEngineProcess()
        {
            ArrayList list = GetOneXCEngineProcess();
            int i = list.Count;
            foreach (Process p in list)
            {
                p.Dispose();
            }
            list.Clear();
            return i;
        }

        /// <summary>
        /// Builds the list from a snapshot of all processes. Any process whose name cannot be read
        /// is logged and skipped. Every non-matching Process is closed in the finally block, so
        /// only the returned matches stay open and the caller must dispose them. The result is
        /// empty, never null, when nothing matches.
        /// </summary>
        public ArrayList GetOneXCEngineProcess()
        {
            Process[] processes = System.Diagnostics.Process.GetProcesses();
            ArrayList proList = new ArrayList();
            foreach (Process p in processes)
            {
                try
                {
                    if (p.ProcessName.Equals(onexEngineProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        proList.Add(p);
                    }

                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug(LOGTAG + "There is a problem getting the onexcengine.exe process. error = " + e.Message, e);
                }
                finally
                {
                    if (!proList.Contains(p))
                    {
                        p.Close();
                        p.Dispose();
                    }
                }
            }
            return proList;
        }

        /// <summary>
        /// Same scan as GetOneXCEngineProcess but matches the GUI name. The caller likewise owns
        /// the returned Process objects.
        /// </summary>
        public ArrayList GetOneXCGuiProcess()
        {
            ArrayList proList = new ArrayList();
            Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (Process p in processes)
            {
                try
                {
                    if (p.ProcessName.Equals(onexGUIProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        proList.Add(p);
                    }

                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Debug(LOGTAG + "There is a problem getting the onexcui.exe process. error = " + e.Message, e);
                }
                finally
                {
                    if (!proList.Contains(p))
                    {
                        p.Close();
                        p.Dispose();
                    }
                }
            }
            return proList;
        }

        /// <summary>
        /// Unless a "rest" provider type is configured and there are subscribers, the event is
        /// raised synchronously and the calling thread then blocks for 3 seconds. After that the
        /// mode switch is queued on the UI dispatcher, which requires Application.Current to exist.
        /// </summary>
        public void HandleOneXEngineForcedOut()
        {
            if (!myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("rest")))
            {
                if (OneXForcedOutEvent != null)
                {
                    OneXForcedOutEvent(this, new EventArgs());
                    System.Threading.Thread.Sleep(3000);
                }
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                SwitchModesDueToOneXForceOut()));
        }

        /// <summary>
        /// The branches are tested in order and the first match wins. Example: active
        /// "telecommuter" with both "cm323sc" and "cm323" configured takes the cm323sc branch. In
        /// each branch, No switches to the other mode with false, and Yes calls SwitchMode with the
        /// mode shown and true.
        /// </summary>
        private void SwitchModesDueToOneXForceOut()
        {
            if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323sc")
                && myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323")))
            {
                MessageBoxResult phoneOutResult = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_OneXForcedOutSignOutSwitchComputer"), MessageBoxButton.YesNo);
                if (phoneOutResult == MessageBoxResult.No)
                {
                    myUserOptionsPaneManager.SwitchMode("computer", false);
                }
                // Switch Modes
                else
                {
                    myUserOptionsPaneManager.SwitchMode("phone", true);
                }
            }
            else if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323")
                && myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323sc")))
            {
                MessageBoxResult computerOutResult = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_OneXForcedOutSignOutSwitchPhone"), MessageBoxButton.YesNo);
                if (computerOutResult == MessageBoxResult.No)
                {
                    myUserOptionsPaneManager.SwitchMode("phone", false);
                }
                // Switch Modes
                else
                {
                    myUserOptionsPaneManager.SwitchMode("computer", true);
                }
            }
            else if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("telecommuter")
                && myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323sc")))
            {
                MessageBoxResult tcResult = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_OneXForcedOutSignOutSwitchPhoneFromTC"), MessageBoxButton.YesNo);
                if (tcResult == MessageBoxResult.No)
                {
                    myUserOptionsPaneManager.SwitchMode("phone", false);
                }
                // Switch Modes
                else
                {
                    myUserOptionsPaneManager.SwitchMode("telecommuter", true);
                }
            }
            else if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("telecommuter")
                && myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("cm323")))
            {
                MessageBoxResult tcResult = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_OneXForcedOutSignOutSwitchComputerFromTC"), MessageBoxButton.YesNo);
                if (tcResult == MessageBoxResult.No)
                {
                    myUserOptionsPaneManager.SwitchMode("computer", false);
                }
                // Switch Modes
                else
                {
                    myUserOptionsPaneManager.SwitchMode("telecommuter", true);
                }
            }
            else if (myConfigurationDataManager.ActiveProviderType == ProviderType.GetProviderType("cm323")
                && myConfigurationDataManager.GetProviderTypes().Contains(ProviderType.GetProviderType("rest")))
            {
                MessageBoxResult computerOutResult = myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText("String_OneXForcedOutSignOutSwitchPhone"), MessageBoxButton.YesNo);
                if (computerOutResult == MessageBoxResult.No)
                {
                    myUserOptionsPaneManager.SwitchMode("phone", false);
                }
                // Switch Modes
                else
                {
                    myUserOptionsPaneManager.SwitchMode("computer", true);
                }
            }
            else
            {
                // Capitalizes the first letter, so "phone" becomes "Phone". Substring(0, 1) needs
                // a non-empty device type.
                String device = myConfigurationDataManager.CurrentDeviceType;
                device = device.Substring(0, 1).ToUpper() + device.Substring(1);
                String displayMessage = device + myLanguageManager.GetDisplayText("String_OneXForcedOutSignOut") + device + myLanguageManager.GetDisplayText("String_SingleMode");

                // This code already runs on the dispatcher, so BeginInvoke queues the pane update
                // after the current work, which means Disabled below runs first.
                Application.Current.Dispatcher.BeginInvoke((Action)delegate()
                {
                    myUserOptionsPaneManager.UpdateOptionPaneToInProgress(displayMessage, true);
                }
                    );
                Disabled();
            }
        }

        /// <summary>
        /// Returns true when no engine is found, when the single engine found has exited, or when
        /// the engine was not started by this instance, and false otherwise. Example: one running
        /// engine that was started here gives false. With two or more engines, all are disposed and
        /// only the started-here flag decides the result.
        /// </summary>
        public bool Disabled()
        {
            ArrayList list = GetOneXCEngineProcess();
            if (list == null || list.Count == 0)
            {
                this.oneXProcessStartedByMe = false;
                list.Clear();
                return true;
            }
            else if (list.Count == 1)
            {
                // there is some one-X engine process existing
                foreach (Process engineP in list)
                {
                    using (engineP)
                    {
                        if (engineP.HasExited)
                        {
                            this.oneXProcessStartedByMe = false;
                            list.Clear();
                            return true;
                        }
                    }
                }
            }
            else
            {
                foreach (Process p in list)
                {
                    p.Dispose();
                }
            }
            list.Clear();
            if (!this.oneXProcessStartedByMe)
            {
                //OneXProcess wasn't started by us, we don't care about the process exited
                return true;
            }
            return false;
        }

        /// <summary>
        /// Kills only the first engine in GetProcesses order, and only if it is still running.
        /// Every engine visited is disposed, and the started-here flag is cleared whenever any
        /// engine was found. Errors are logged, not thrown.
        /// </summary>
        public void KillStaledEngineProcess()
        {
            ArrayList list = GetOneXCEngineProcess();
            try
            {
                if (list != null && list.Count > 0)
                {
                    int count = 0;
                    foreach (Process p in list)
                    {
                        using (p)
                        {
                            // make sure that main process running
                            if (!p.HasExited && count == 0)
                            {
                                p.Kill();
                            }
                            count++;
                        }
                    }
                    this.oneXProcessStartedByMe = false;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Failed to kill " + onexEngineProcessName + " process. error = " + e.Message, e);
            }
            finally
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Kills the first engine, then the first GUI process, without checking its session or
        /// whether it has exited. Any failure is logged.
        /// </summary>
        public void KillEngineStartedByOthers()
        {
            //KillStaledEngineProcess is to kill one engine process which is the left of last one.
            KillStaledEngineProcess();

            ArrayList list = GetOneXCGuiProcess();
            try
            {
                if (list != null && list.Count > 0)
                {
                    int count = 0;
                    foreach (Process p in list)
                    {
                        using (p)
                        {
                            //kill processe starting in order
                            if (count == 0)
                            {
                                p.Kill();
                            }
                            count++;
                        }
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Debug(LOGTAG + "Failed to kill " + onexGUIProcessName + " process. error = " + e.Message, e);
            }
            finally
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Raised through EnableRaisingEvents when the started engine exits, on a thread-pool
        /// thread since no SynchronizingObject is set.
        /// </summary>
        public void proc_Exited(object sender, System.EventArgs e)
        {
            this.oneXProcessStartedByMe = false;
        }
    }
}
