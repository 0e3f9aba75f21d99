using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Reply to Tachyon.SteamAuthenticate, with the persona that signed in.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(1u)]
    public struct AuthenticateResponse_t
    {
        public UInt32 size;
        public UInt32 type;
        public UInt64 call;
        public TResult result;
        public UInt32 attachmentHandle;
        public PersonaID_t personaId;
    }
}
