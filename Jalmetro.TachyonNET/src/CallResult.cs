using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Fires once with the reply to one call handle, on the thread that runs Tachyon.RunCallbacks.
    /// </summary>
    public sealed class CallResult<T> where T : new()
    {
        public delegate void DispatchDelegate(T msg, bool ioFailure);

        private readonly DispatchDelegate callback;
        private readonly CallbackDispatch.NativeDispatch native;

        internal CallResult(UInt64 call, DispatchDelegate callback)
        {
            this.callback = callback;
            native = OnDispatch;
            lock (CallbackDispatch.PendingCallResults)
                CallbackDispatch.PendingCallResults.Add(this);
            NativeInterop.RegisterCallResult(Marshal.GetFunctionPointerForDelegate(native), call);
        }

        /// <summary>
        /// Native code drops the registration once it has fired, so this lets go of itself.
        /// </summary>
        private void OnDispatch(IntPtr data, bool ioFailure)
        {
            lock (CallbackDispatch.PendingCallResults)
                CallbackDispatch.PendingCallResults.Remove(this);
            callback(ioFailure ? default(T) : CallbackDispatch.Read<T>(data), ioFailure);
        }
    }
}
