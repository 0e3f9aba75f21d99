using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Receives every notification of T's callback id while it is alive; a later Callback for the
    /// same id takes its place.
    /// </summary>
    public sealed class Callback<T> where T : new()
    {
        public delegate void DispatchDelegate(T msg);

        private readonly uint callbackId;
        private readonly CallbackDispatch.NativeDispatch native;
        private readonly IntPtr pointer;

        public Callback(DispatchDelegate callback)
        {
            callbackId = CallbackDispatch.IdentityOf(typeof(T));
            native = (data, ioFailure) => callback(CallbackDispatch.Read<T>(data));
            pointer = Marshal.GetFunctionPointerForDelegate(native);
            lock (CallbackDispatch.RegisteredCallbacks)
            {
                CallbackDispatch.RegisteredCallbacks[callbackId] = pointer;
                NativeInterop.RegisterCallback(pointer, callbackId);
            }
        }

        /// <summary>
        /// Unregisters only while the id is still this Callback's own registration.
        /// </summary>
        ~Callback()
        {
            lock (CallbackDispatch.RegisteredCallbacks)
            {
                IntPtr current;
                if (CallbackDispatch.RegisteredCallbacks.TryGetValue(callbackId, out current) && current == pointer)
                {
                    CallbackDispatch.RegisteredCallbacks.Remove(callbackId);
                    NativeInterop.UnregisterCallback(callbackId);
                }
            }
        }
    }
}
