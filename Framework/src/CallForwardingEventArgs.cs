namespace Framework
{
    /// <summary>
    /// A call forwarding change for a mode ("computer" or "phone"); WaitToSet tells that a
    /// set-forwarding request is still waiting for its result.
    /// </summary>
    public class CallForwardingEventArgs
    {
        private string mode;
        private bool waitToSet;

        public CallForwardingEventArgs(string mode, bool waitToSet)
        {
            this.mode = mode;
            this.waitToSet = waitToSet;
        }

        public string Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        public bool WaitToSet
        {
            get
            {
                return waitToSet;
            }
            set
            {
                waitToSet = value;
            }
        }
    }
}
