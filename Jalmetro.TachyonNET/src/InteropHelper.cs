using System;
using System.Text;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// This class provides some convenience methods for reading null-terminated UTF-8 strings from marshalled byte buffers.
    /// </summary>
    class InteropHelper
    {
        public static string ConvertUTF8FromArray(Byte[] source)
        {
            string s = Encoding.UTF8.GetString(source);
            int end = s.IndexOf('\0');
            return end < 0 ? s : s.Substring(0, end);
        }

        /// <summary>
        /// Stops at the first zero byte or the end of the buffer, so text that has no terminator is
        /// cut off at the buffer's end, not read beyond it.
        /// </summary>
        public static string ConvertUTF8FromArray(Byte[] source, UInt16 offset)
        {
            int count = 0;
            while (offset + count < source.Length && source[offset + count] != '\0')
            {
                count++;
            }
            // At the end of the buffer this returns an empty string; an offset past the end makes
            // GetString throw.
            return Encoding.UTF8.GetString(source, offset, count);
        }
    }
}
