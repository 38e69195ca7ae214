// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the IAsyncResult of its Begin/End pairs.
// The stand-in finishes each operation before Begin returns, then calls the callback.
using System;
using System.Threading;

namespace Microsoft.Lync.Model
{
    internal class StandInAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

        internal StandInAsyncResult(object result, Exception error, object asyncState)
        {
            Result = result;
            Error = error;
            AsyncState = asyncState;
        }

        internal object Result { get; private set; }
        internal Exception Error { get; private set; }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        /// <summary>Runs the operation, then the callback, and hands back the finished result.</summary>
        internal static IAsyncResult Run(Func<object> operation, AsyncCallback callback, object asyncState)
        {
            object result = null;
            Exception error = null;
            try
            {
                result = operation();
            }
            catch (Exception e)
            {
                // Failures come back from End as the SDK's own exception type.
                error = (e as LyncClientException) ?? new OperationException(e.Message);
            }
            StandInAsyncResult ar = new StandInAsyncResult(result, error, asyncState);
            if (callback != null)
            {
                callback(ar);
            }
            return ar;
        }

        /// <summary>End half of a pair: the result, or the operation's error thrown again.</summary>
        internal static object End(IAsyncResult ar)
        {
            StandInAsyncResult result = ar as StandInAsyncResult;
            if (result == null)
            {
                throw new ArgumentException("Not a result of this client", "ar");
            }
            if (result.Error != null)
            {
                throw result.Error;
            }
            return result.Result;
        }
    }
}
