/*
 * Wraps the DispatcherTimers used by a call control bar. Conversation and hold timers tick every
 * second and write the elapsed wall-clock time into a TextBlock they create and return. A 200 ms
 * position monitor runs until stopped, while the one-second close-window timer and ten-second
 * failed-state timer each fire once. Every tick is forwarded to the ICallControlBar. The
 * constructor subscribes the handlers and CleanUp removes them. BeginTimingConversationDuration
 * must run before CreateConversationTimer, because elapsed time is measured from the connect time
 * it records. Both call timers write into the single timer field, so whichever TextBlock was
 * created last receives both updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Framework
{
    public class CCBarTimerUtility
    {
        private const int PosMonitorInterval = 200;

        private DispatcherTimer conversationDurationTimer = new DispatcherTimer();
        private DispatcherTimer holdDurationTimer = new DispatcherTimer();
        private DispatcherTimer closeWindowTimer = new DispatcherTimer();
        private DispatcherTimer refreshCCbarFailedStateTimer = new DispatcherTimer();

        private DateTime conversationConnectedTime;
        private DateTime conversationHeldTime;
        private TimeSpan conversationDuration;
        private TimeSpan conversationHeldDuration;
        private TextBlock timer;

        private DispatcherTimer posMonitorTimer;

        /// <summary>
        /// Set when the close-window timer expires by itself; KeepConversationWindowOpen reads and
        /// clears it.
        /// </summary>
        private bool timerStoppedAutomatically;

        private ICallControlBar myCCBar;

        public CCBarTimerUtility(ICallControlBar ccbar)
        {
            myCCBar = ccbar;
            // The cast requires the call bar to be a Window; otherwise an InvalidCastException is
            // thrown. This timer runs on that window's dispatcher at Send priority, while the
            // field-initialized timers use the constructing thread's dispatcher.
            posMonitorTimer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send, ((Window)myCCBar).Dispatcher);
            posMonitorTimer.Tick += new EventHandler(myCCBar.posMonitorTimer_Tick);
            holdDurationTimer.Tick += new EventHandler(HoldDurationTimer_Tick);
            closeWindowTimer.Tick += new EventHandler(CloseWindowTimer_Tick);
            conversationDurationTimer.Tick += new EventHandler(Timer_Tick);
            refreshCCbarFailedStateTimer.Tick += new EventHandler(refreshCCbarFailedStateTimer_Tick);
        }

        public void CleanUp()
        {
            if (posMonitorTimer != null)
            {
                // Unsubscribing with a new delegate works because delegates compare equal when
                // target and method match.
                posMonitorTimer.Tick -= new EventHandler(myCCBar.posMonitorTimer_Tick);
            }
            if (holdDurationTimer != null)
            {
                holdDurationTimer.Tick -= new EventHandler(HoldDurationTimer_Tick);
            }
            if (closeWindowTimer != null)
            {
                closeWindowTimer.Tick -= new EventHandler(CloseWindowTimer_Tick);
            }
            if (conversationDurationTimer != null)
            {
                conversationDurationTimer.Tick -= new EventHandler(Timer_Tick);
            }
            if (refreshCCbarFailedStateTimer != null)
            {
                refreshCCbarFailedStateTimer.Tick -= new EventHandler(refreshCCbarFailedStateTimer_Tick);
            }
        }

        public Boolean IsPosMonitorTimerRunning
        {
            get
            {
                return posMonitorTimer.IsEnabled;
            }
        }

        public bool IsConversationConnectedTimeNull
        {
            get
            {
                return false;
            }
        }

        public void StopTimers()
        {
            StopCallTimers();
            if (posMonitorTimer != null)
            {
                posMonitorTimer.Stop();
            }
            if (closeWindowTimer != null)
            {
                closeWindowTimer.Stop();
            }
            if (refreshCCbarFailedStateTimer != null)
            {
                refreshCCbarFailedStateTimer.Stop();
            }
        }

        public void StopCallTimers()
        {
            if (conversationDurationTimer != null)
            {
                conversationDurationTimer.Stop();
            }
            if (holdDurationTimer != null)
            {
                holdDurationTimer.Stop();
            }
        }

        public void StartPosMonitorTimer()
        {
            posMonitorTimer.Interval = new TimeSpan(0, 0, 0, 0, PosMonitorInterval);
            posMonitorTimer.Start();
        }
        public void StopPosMonitorTimer()
        {
            posMonitorTimer.Stop();
        }

        public void BeginTimingConversationDuration()
        {
            conversationConnectedTime = DateTime.Now;
            // 10000 ticks is one millisecond; the value is replaced as soon as a tick or
            // CreateConversationTimer recomputes the duration.
            conversationDuration = new TimeSpan(10000L);
        }
        public TextBlock BeginTimingConversationHeld()
        {
            conversationHeldTime = DateTime.Now;
            // The hold timer starts at once, so the returned TextBlock first shows "00:00" and
            // updates each second.
            conversationHeldDuration = new TimeSpan(10000L);
            timer = new TextBlock();
            timer.Text = formatTimerString(conversationHeldDuration);
            StartHeldDurationTimer();
            return timer;
        }

        public void InitializeAndStartCloseWindowTimer()
        {
            closeWindowTimer.Interval = new TimeSpan(0, 0, 0, 1);
            closeWindowTimer.Start();
        }

        public void InitializeAndStartRefreshCCbarFailedStateTimer()
        {
            refreshCCbarFailedStateTimer.Interval = new TimeSpan(0, 0, 0, 10);
            refreshCCbarFailedStateTimer.Start();
        }

        public bool IsCloseWindowTimerEnabled()
        {
            return closeWindowTimer.IsEnabled;
        }

        private void CloseWindowTimer_Tick(object sender, EventArgs e)
        {
            // Shares its lock with KeepConversationWindowOpen, so only one of them can stop a
            // running timer and decide the flag. Stopping here makes the timer fire once.
            lock (closeWindowTimer)
            {
                if (closeWindowTimer.IsEnabled)
                {
                    closeWindowTimer.Stop();
                    timerStoppedAutomatically = true;
                    myCCBar.closeWindowTimer_Tick();
                }
            }
        }

        private void refreshCCbarFailedStateTimer_Tick(object sender, EventArgs e)
        {
            lock (refreshCCbarFailedStateTimer)
            {
                if (refreshCCbarFailedStateTimer.IsEnabled)
                {
                    // Stopped before the callback, so the refresh happens once per
                    // InitializeAndStartRefreshCCbarFailedStateTimer call.
                    refreshCCbarFailedStateTimer.Stop();
                    myCCBar.refreshCCbarFailedStateTimer_Tick();
                }
            }
        }

        private void StartConversationTimer()
        {
            conversationDurationTimer.Interval = new TimeSpan(0, 0, 1);
            conversationDurationTimer.Start();
        }

        public void StopConversationDurationTimer()
        {
            conversationDurationTimer.Stop();
        }

        private void StartHeldDurationTimer()
        {
            holdDurationTimer.Interval = new TimeSpan(0, 0, 1);
            holdDurationTimer.Start();
        }

        public void StopHoldDurationTimer()
        {
            holdDurationTimer.Stop();
        }

        private void HoldDurationTimer_Tick(object sender, EventArgs e)
        {
            // Recomputed from the start time instead of counting ticks, so late ticks do not make
            // the display drift.
            conversationHeldDuration = DateTime.Now - conversationHeldTime;
            timer.Text = formatTimerString(conversationHeldDuration);
            myCCBar.holdDurationTimer_Tick();
        }

        /// <summary>
        /// Returns true if it stops a running timer, or if the timer was never left to expire since
        /// the last call. It returns false only right after an automatic expiry. Example: the timer
        /// starts and fires, and the flag becomes true; the first call then returns false and
        /// clears the flag, and a second call returns true.
        /// </summary>
        public bool KeepConversationWindowOpen()
        {
            lock (closeWindowTimer)
            {
                bool result = false;
                if (closeWindowTimer.IsEnabled)
                {
                    closeWindowTimer.Stop();
                    result = true;
                }
                else if (!timerStoppedAutomatically)
                {
                    result = true;
                }
                timerStoppedAutomatically = false;

                return result;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            conversationDuration = DateTime.Now - conversationConnectedTime;
            timer.Text = formatTimerString(conversationDuration);
            myCCBar.timer_Tick();
        }

        public TextBlock CreateConversationTimer()
        {
            // Uses conversationConnectedTime as set by BeginTimingConversationDuration; without
            // that call it measures from DateTime's default value.
            conversationDuration = DateTime.Now - conversationConnectedTime;
            timer = new TextBlock();
            timer.Text = formatTimerString(conversationDuration);
            timer.FontSize = (double)11;
            timer.FontStyle = GUIConstants.FontStyle;
            timer.FontFamily = GUIConstants.FontFamily;
            StartConversationTimer();
            return timer;
        }

        private static String formatTimerString(TimeSpan time)
        {
            // Hours appear only after one full hour. For example, 3725 seconds gives "01:02:05"
            // and 65 seconds gives "01:05". Whole hours come from TotalHours, so 25 hours shows as
            // "25" rather than wrapping to days.
            if ((int)time.TotalHours > 0)
            {
                return System.String.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
            }
            // Index 0 is supplied but skipped by the format string, leaving only minutes and
            // seconds.
            return System.String.Format("{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }
    }
}
