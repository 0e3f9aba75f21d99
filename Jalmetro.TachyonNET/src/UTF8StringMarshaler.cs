using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Passes a string to native code as zero-terminated UTF-8 (null as a null pointer) and frees
    /// the copy after the call.
    /// </summary>
    public class UTF8StringMarshaler : ICustomMarshaler
    {
        private static readonly UTF8StringMarshaler instance = new UTF8StringMarshaler();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;
            byte[] bytes = Encoding.UTF8.GetBytes((string)managedObj);
            IntPtr native = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, native, bytes.Length);
            Marshal.WriteByte(native, bytes.Length, 0);
            return native;
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        /// <summary>
        /// Every string it marshals is [In], so nothing comes back from native code.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException();
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
