using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// What CallResult and Callback share: the native function pointer type, the delegates kept
    /// alive while registered, and the turning of a native reply into its managed type.
    /// </summary>
    internal static class CallbackDispatch
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void NativeDispatch(IntPtr data, [MarshalAs(UnmanagedType.I1)] bool ioFailure);

        /// <summary>
        /// Registered call results, held here until they fire.
        /// </summary>
        internal static readonly HashSet<object> PendingCallResults = new HashSet<object>();

        /// <summary>
        /// The function pointer registered for each callback id; native code keeps one per id.
        /// </summary>
        internal static readonly Dictionary<uint, IntPtr> RegisteredCallbacks = new Dictionary<uint, IntPtr>();

        /// <summary>
        /// The native struct behind T: the TInternal of an ICallWraper, else T itself.
        /// </summary>
        internal static Type NativeStructOf(Type t)
        {
            Type wraper = t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICallWraper<>));
            return wraper == null ? t : wraper.GetGenericArguments()[0];
        }

        internal static uint IdentityOf(Type t)
        {
            return ((CallbackIdentityAttribute)Attribute.GetCustomAttribute(NativeStructOf(t), typeof(CallbackIdentityAttribute))).Identity;
        }

        internal static T Read<T>(IntPtr data) where T : new()
        {
            Type nativeStruct = NativeStructOf(typeof(T));
            object reply = Marshal.PtrToStructure(data, nativeStruct);
            if (nativeStruct == typeof(T))
                return (T)reply;
            T wraper = new T();
            typeof(ICallWraper<>).MakeGenericType(nativeStruct).GetMethod("Wrap").Invoke(wraper, new[] { reply });
            return wraper;
        }
    }
}
