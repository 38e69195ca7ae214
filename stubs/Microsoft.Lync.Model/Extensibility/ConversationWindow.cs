// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Extensibility): the window of a
// conversation. It keeps its place and size; there is no native window behind its handle.
using System;

namespace Microsoft.Lync.Model.Extensibility
{
    public class ConversationWindow
    {
        // Where a new window opens, and its size, in screen pixels.
        private const int InitialLeft = 100;
        private const int InitialTop = 100;
        private const int InitialWidth = 500;
        private const int InitialHeight = 400;

        private readonly Automation automation;

        internal ConversationWindow(Automation automation, Conversation.Conversation conversation, IntPtr handle)
        {
            this.automation = automation;
            Conversation = conversation;
            Handle = handle;
            Left = InitialLeft;
            Top = InitialTop;
            Width = InitialWidth;
            Height = InitialHeight;
        }

        public Conversation.Conversation Conversation { get; private set; }
        public IntPtr Handle { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Resize(int width, int height)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentOutOfRangeException(width < 0 ? "width" : "height");
            }
            Width = width;
            Height = height;
        }

        public void Move(int left, int top)
        {
            Left = left;
            Top = top;
        }

        public void Close()
        {
            automation.CloseWindow(this);
        }
    }
}
