using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Reply to Tachyon.GetTachyonServerIdentity: which service this is and the host of its web
    /// API. The strings are offsets into _strings, as in Chat.JoinRoomResponse_t.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(3u)]
    public struct ServerIdentityResponse_t
    {
        public UInt32 size;
        public UInt32 type;
        public UInt64 call;
        public TResult result;
        public UInt32 attachmentHandle;
        private UInt16 _identity;
        private UInt16 _url;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        private byte[] _strings;

        public string identity
        {
            get { return InteropHelper.ConvertUTF8FromArray(_strings, _identity); }
        }

        public string url
        {
            get { return InteropHelper.ConvertUTF8FromArray(_strings, _url); }
        }
    }
}
