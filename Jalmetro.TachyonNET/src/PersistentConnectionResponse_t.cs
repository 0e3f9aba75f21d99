using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Reply to Tachyon.CreatePersistentConnection and Tachyon.ClosePersistentConnection.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(2u)]
    public struct PersistentConnectionResponse_t
    {
        public UInt32 size;
        public UInt32 type;
        public UInt64 call;
        public TResult result;
        public UInt32 attachmentHandle;
    }
}
