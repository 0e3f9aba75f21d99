using System;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// The handle of an asynchronous native call; 0 when the call was not made.
    /// </summary>
    public struct TachyonAPICall_t
    {
        private readonly UInt64 handle;

        public TachyonAPICall_t(UInt64 handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Registers callback for the reply to this call; null when the handle is 0.
        /// </summary>
        public CallResult<T> OnResponse<T>(CallResult<T>.DispatchDelegate callback) where T : new()
        {
            return handle == 0 ? null : new CallResult<T>(handle, callback);
        }
    }
}
