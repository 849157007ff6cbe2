// Stand-in support for the XNA 4.0 GamerServices and Storage stand-ins (MonoGame 3.8 has neither):
// an IAsyncResult that is complete as soon as it is made, carrying the value that the End* call returns.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    internal class CompletedAsyncResult : IAsyncResult
    {
        readonly ManualResetEvent waitHandle = new ManualResetEvent(true);

        public CompletedAsyncResult(object state, object value)
        {
            AsyncState = state;
            Value = value;
        }

        public object Value { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        /// <summary>
        /// Makes the result and hands it to the callback, as XNA does when the operation ends.
        /// </summary>
        public static IAsyncResult Complete(AsyncCallback callback, object state, object value)
        {
            CompletedAsyncResult result = new CompletedAsyncResult(state, value);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }
    }
}
