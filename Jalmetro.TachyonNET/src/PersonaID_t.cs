using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// The 16 bytes of a persona id; ToString gives the Guid's text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PersonaID_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private byte[] id;

        public PersonaID_t(byte[] id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return new Guid(id).ToString();
        }
    }
}
