using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Jalmetro.TachyonNET
{
    public static class GameProperty
    {
        /// <summary>
        /// Passing a null key asks for every property in one reply.
        /// </summary>
        public static TachyonAPICall_t GetAllGameProperties()
        {
            return GetGameProperty(null);
        }

        public static TachyonAPICall_t GetGameProperty(string key)
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.GetGameProperty(key));
        }

        /// <summary>
        /// Wraps a property reply. Items store only an index back into this object, so each Key and
        /// Value read decodes from the current buffer.
        /// </summary>
        public class GetGamePropertyResponse_t : ICallWraper<Internal.GetGamePropertyResponse_Internal_t>
        {
            private Internal.GetGamePropertyResponse_Internal_t wrapee;
            private IList<Item> _items = null;

            internal GetGamePropertyResponse_t(Internal.GetGamePropertyResponse_Internal_t wrapee)
            {
                Wrap(wrapee);
            }
            public GetGamePropertyResponse_t()
            {
            }
            public void Wrap(Internal.GetGamePropertyResponse_Internal_t wrapee)
            {
                this.wrapee = wrapee;
                _items = null;
            }

            public TResult Result
            {
                get { return wrapee.result; }
            }

            /// <summary>
            /// Built once per wrapped reply and cached; the indices run from 0 to count minus one, and
            /// items holds at most 64 entries.
            /// </summary>
            public IList<Item> Items
            {
                get
                {
                    if (_items == null)
                    {
                        List<Item> items = new List<Item>();
                        for (uint i = 0; i < wrapee.count; ++i)
                        {
                            items.Add(new Item(this, (int)i));
                        }
                        _items = items;
                    }
                    return _items;
                }
            }

            public class Item
            {
                private GetGamePropertyResponse_t _msg;
                private int _idx;

                internal Item(GetGamePropertyResponse_t msg, int idx)
			    {
                    _msg = msg;
                    _idx = idx;
                }
                public String Key
                {
                    // Reads the wrapee field through the parent each time, so a later Wrap on the
                    // parent changes what existing items return.
                    get { return  InteropHelper.ConvertUTF8FromArray(_msg.wrapee.strings, _msg.wrapee.items[_idx].key); }
                }
                public String Value
                {
                    get { return InteropHelper.ConvertUTF8FromArray(_msg.wrapee.strings, _msg.wrapee.items[_idx].value); }
                }
            }
        }

        public static class Internal
        {
            [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(225u)]
            public struct GetGamePropertyResponse_Internal_t
            {
                public UInt32 size;
                public UInt32 type;
                public UInt64 call;
                public TResult result;
                public UInt32 attachmentHandle;
                public UInt32 count;
                /// <summary>
                /// Up to 64 key and value pairs, whose offsets both point into the shared strings
                /// buffer.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                public Item[] items;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12004)]
                public byte[] strings;

                [StructLayout(LayoutKind.Sequential, Pack = 8)]
                public struct Item
                {
                    public UInt16 key;
                    public UInt16 value;
                }
            }
        }
    }
}
