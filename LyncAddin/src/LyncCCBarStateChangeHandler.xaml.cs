/*
 * Couples a call control bar to one Lync conversation. The constructor builds the bar first and
 * then fills the base handler's shared members from it and from bootstrapper services.
 * Answer-failure messages are shown through the UI dispatcher.
 */
using System;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model;
using Framework;
using System.Windows;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using System.Windows.Automation;
using System.Windows.Threading;
using RestProvider;
using ExtRequestFramework;

namespace LyncAddin
{
    public class LyncCCBarStateChangeHandler : CCBarSystemStateChangeHandler
    {
        private IPopupManager myPopupManager;
        private ILanguageManager myLanguageManager;

        /// <summary>
        /// The bar must be created first, because the timer, dial pad and EC500 managers are read
        /// from that new LyncCallControlBar.
        /// </summary>
        public LyncCCBarStateChangeHandler(LyncAddinConversation conversation, IBootstrapper myBootstrapper)
        {
            MyCCBar = (ICallControlBar) new LyncCallControlBar(conversation, myBootstrapper);
            MyCCBarConversation = conversation;
            MyConversationManager = myBootstrapper.ConversationManager;
            MyPreferredDeviceManager = myBootstrapper.PreferredDeviceManager;
            MyTimerUtility = ((LyncCallControlBar)MyCCBar).TimerUtility;
            MyDialPadManager = ((LyncCallControlBar)MyCCBar).DialPadManager;
            MyEC500Manager = ((LyncCallControlBar)MyCCBar).EC500Manager;
            myPopupManager = myBootstrapper.PopupManager;
            myLanguageManager = myBootstrapper.LanguageManager;
        }

        /// <summary>
        /// msg is a language key translated by GetDisplayText. BeginInvoke queues the dialog on the
        /// UI thread at Send priority, so any thread can call this, and it returns before the
        /// dialog appears.
        /// </summary>
        public override void ShowAnsweringFailedMsg(String msg)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                myPopupManager.ShowErrorMsgDialog(Application.Current.MainWindow, myLanguageManager.GetDisplayText(msg), MessageBoxButton.OK);
            }), DispatcherPriority.Send);
        }
    }
}
