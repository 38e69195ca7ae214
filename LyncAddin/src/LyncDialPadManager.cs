using System.Windows;
using Framework;

namespace LyncAddin
{
    /// <summary>
    /// The Lync side of a conversation's dial pad: the pad is a LyncDialPad whose keys come back
    /// to the DialPadManager, which sends them as tones and places, shows and closes the pad.
    /// </summary>
    public class LyncDialPadManager : DialPadManager
    {
        public LyncDialPadManager(IConversation conversation, IBootstrapper bootstrapper)
            : base(conversation, bootstrapper)
        {
        }

        protected override Window CreateDialPadWindow()
        {
            LyncDialPad dialPad = new LyncDialPad(MyBootstrapper);
            dialPad.MyDialPadMgr = this;
            // Owned by the call control bar that opens it, the pad stays above the bar and is
            // minimized with it.
            Window callControlBar = MyConversation.CallControlBar as Window;
            if (callControlBar != null && callControlBar.IsVisible)
            {
                dialPad.Owner = callControlBar;
            }
            return dialPad;
        }

        protected override void ShowDialedKey(string displayKey)
        {
            LyncDialPad dialPad = DialPadWindow as LyncDialPad;
            if (dialPad != null)
            {
                dialPad.DialPadTextBox.AppendText(displayKey);
            }
        }
    }
}
