using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Jalmetro.TachyonNET
{

	/// <summary>
	/// Static entry points for chat. Each request method checks platform support first, then hands
	/// the native call handle to a TachyonAPICall_t; the reply arrives later as a callback struct.
	/// </summary>
	public static class Chat
	{
        /// <summary>
        /// The returned Callback must be kept alive by the caller for notifications to keep
        /// arriving; dropping it leaves nothing holding the registration.
        /// </summary>
        public static Callback<ChatNotification_t> RegisterForChatCallbacks(Callback<ChatNotification_t>.DispatchDelegate callback)
        {
            return new Callback<ChatNotification_t>(callback);
        }
        public static Callback<RoomPersonaNotification_t> RegisterForRoomPersonaCallbacks(Callback<RoomPersonaNotification_t>.DispatchDelegate callback)
        {
            return new Callback<RoomPersonaNotification_t>(callback);
        }

        /// <summary>
        /// Guids cross to native code as the 16 bytes from ToByteArray, which stores the first
        /// three fields little-endian, so the native side must read them in that order.
        /// </summary>
        public static TachyonAPICall_t SendChatMessage(MessageType type, Guid target, ProviderType providerType, string providerId, string msg)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.SendChatMessage(type, target.ToByteArray(), providerType, providerId, msg));
        }
        public static TachyonAPICall_t SendPrivateChatMessage(Guid target, string msg)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t( NativeInterop.SendPrivateChatMessage(target.ToByteArray(), msg));
        }
        public static TachyonAPICall_t SendRoomChatMessage(Guid target, string msg)
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.SendRoomChatMessage (target.ToByteArray(), msg));
        }
        public static TachyonAPICall_t SendPrivateChatMessageGalaxy(ulong galaxyId, string msg)
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.SendPrivateChatMessageGalaxy(galaxyId, msg));
        }
        public static TachyonAPICall_t SendPrivateChatMessageSteam(ulong steamId, string msg)
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.SendPrivateChatMessageSteam(steamId, msg));
        }
        public static TachyonAPICall_t JoinRoom(Guid roomId)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.JoinRoom(roomId.ToByteArray()));
        }
        public static TachyonAPICall_t LeaveRoom(Guid roomId)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.LeaveRoom(roomId.ToByteArray()));
        }
        public static TachyonAPICall_t GetRoomPersonaList(Guid roomId, uint offset, uint count)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.GetRoomPersonaList (roomId.ToByteArray(), offset, count));
        }
        public static TachyonAPICall_t MutePersona(Guid personaId)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.MutePersona(personaId.ToByteArray()));
        }
        public static TachyonAPICall_t ReportPersona(Guid personaId, Guid roomId, ReportType reportType, string description)
        {   
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.ReportPersona (personaId.ToByteArray(), roomId.ToByteArray(), reportType, description));
        }

        /// <summary>
        /// Meta room ids put the room kind in the first field, the product in the second and the
        /// caller's id in the third, leaving the last eight bytes zero. For example id 5 gives kind
        /// 1, product 0, id 5.
        /// </summary>
        public static Guid GetGlobalMetaRoomId(short id) {
            Guid roomId = new Guid(1, 0, id, new byte[8]);
            return roomId;
        }
        public static Guid GetProductMetaRoomId(short id) {
            Guid roomId = new Guid(2, 0, id, new byte[8]);
            return roomId;
        }
        /// <summary>
        /// Same layout as the other meta rooms with kind 3, and productId fills the second field
        /// where the other kinds put zero.
        /// </summary>
        public static Guid GetCrossOverProductMetaRoomId(short id, short productId) {
            Guid roomId = new Guid(3, productId, id, new byte[8]);
            return roomId;
        }

        /// <summary>
        /// Sequential layout and the fixed array sizes must match the native reply byte for byte;
        /// changing a field's type, order or SizeConst shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(231u)]
		public struct JoinRoomResponse_t
		{
			public UInt32 size;
            public UInt32 type;
            public UInt64 call;
            public TResult result;
            public UInt32 attachmentHandle;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] _roomId;
            /// <summary>
            /// The name and message fields are byte offsets into _strings, not the text itself;
            /// each string runs from its offset to the next zero byte.
            /// </summary>
            private UInt16 _roomName;
            private UInt16 _messageOfTheDay;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
            private byte[] _strings;

            public Guid roomId
            {
                get { return new Guid(_roomId); }
            }

            public string roomName
            {
                get { return InteropHelper.ConvertUTF8FromArray(_strings, _roomName); }
            }

            public string messageOfTheDay
            {
                get { return InteropHelper.ConvertUTF8FromArray(_strings, _messageOfTheDay); }
            }
        }

        /// <summary>
        /// Wraps the raw persona list reply. Personas share this object's string buffer, so they
        /// read their names through it.
        /// </summary>
        public class RoomPersonaListResponse_t : ICallWraper<Internal.RoomPersonaListResponse_Internal_t>, IPackedStringObject
        {
            Internal.RoomPersonaListResponse_Internal_t wrapee;
            IList<Chat.Persona_t> _personas = null;

            internal RoomPersonaListResponse_t(Internal.RoomPersonaListResponse_Internal_t wrapee)
            {
                Wrap(wrapee);
            }
            public RoomPersonaListResponse_t()
            {
            }
            public void Wrap(Internal.RoomPersonaListResponse_Internal_t wrapee)
            {
                this.wrapee = wrapee;
                _personas = null;
            }

            public TResult Result
            {
                get { return wrapee.result;}
            }
            public UInt32 Offset
            {
                get { return wrapee.offset; }
            }
            public UInt32 TotalCount
            {
                get { return wrapee.totalCount; }
            }
            public IList<Chat.Persona_t> Personas
            {
                get
                {
                    // The list is built once per wrapped reply and cached.
                    if (_personas == null)
                    {
                        List<Chat.Persona_t> personas = new List<Chat.Persona_t>();
                        // Only the first count entries are filled; personas holds at most 50, so a
                        // count above 50 would index past the array.
                        for(uint i = 0; i < wrapee.count; ++i)
                        {
                            personas.Add (new Chat.Persona_t(this, wrapee.personas[i]));
                        }
                        _personas = personas;
                    }
                    return _personas; 
                }
            }
            public byte[] PackedStrings
            {
                get { return wrapee.strings; }
            }
        }

        /// <summary>
        /// Wraps a chat message event. The source and destination persona objects are created on
        /// first read and then cached until the next Wrap.
        /// </summary>
        public class ChatNotification_t : ICallWraper<Internal.ChatNotification_Internal_t>, IPackedStringObject
        {
            Internal.ChatNotification_Internal_t wrapee;
            Chat.Persona_t _destination;
            Chat.Persona_t _source;

            internal ChatNotification_t(Internal.ChatNotification_Internal_t wrapee)
			{
                Wrap(wrapee);
			}
            public ChatNotification_t()
            {
            }
            public void Wrap(Internal.ChatNotification_Internal_t wrapee)
			{
                this.wrapee = wrapee;
                _destination = _source = null;
			}

            public TResult Result
            {
                get { return wrapee.result;}
            }
            public MessageType messageType
            {
                get { return wrapee.messageType; }
            }

			public Guid roomId
			{
                get { return new Guid(wrapee.roomId); }
			}

			public DateTime timestamp
			{
                // The native timestamp is seconds since the Unix epoch in UTC; for example 86400
                // reads as 2 January 1970 00:00 UTC.
                get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(wrapee.timestamp); }
			}

            public Chat.Persona_t destination
			{
                get { if (_destination == null) _destination = new Chat.Persona_t(this, wrapee.destination); return _destination; }
			}

            public Chat.Persona_t source
			{
                get { if (_source == null) _source = new Chat.Persona_t(this, wrapee.source); return _source; }
			}
            public string body
            {
                // body is an offset into the packed string buffer, decoded up to the first zero
                // byte.
                get { return InteropHelper.ConvertUTF8FromArray(PackedStrings, wrapee.body);}
            }
            public byte[] PackedStrings
            {
                get { return wrapee.strings; }
            }
        }

        /// <summary>
        /// Wraps a room enter or leave event for one persona, with the same lazy, cached persona as
        /// the chat notification.
        /// </summary>
        public class RoomPersonaNotification_t : ICallWraper<Internal.RoomPersonaNotification_Internal_t>, IPackedStringObject
        {
            Internal.RoomPersonaNotification_Internal_t wrapee;
            Chat.Persona_t _persona;

            internal RoomPersonaNotification_t(Internal.RoomPersonaNotification_Internal_t wrapee)
            {
                Wrap(wrapee);
            }
            public RoomPersonaNotification_t()
            {
            }
            public void Wrap(Internal.RoomPersonaNotification_Internal_t wrapee)
            {
                this.wrapee = wrapee;
                _persona = null;
            }

            public TResult Result
            {
                get { return wrapee.result;}
            }

            public EventType eventType
            {
                get { return wrapee.eventType; }
            }

            public Guid roomId
            {
                get { return new Guid(wrapee.roomId); }
            }

            public DateTime timestamp
            {
                get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(wrapee.timestamp); }
            }

            public Chat.Persona_t persona
            {
                get { if (_persona == null) _persona = new Chat.Persona_t(this, wrapee.persona); return _persona; }
            }

            public byte[] PackedStrings
            {
                get { return wrapee.strings; }
            }
        }

        /// <summary>
        /// A persona holds its fixed fields and reads its strings from the packed buffer of the
        /// reply it came from, so that reply must stay reachable.
        /// </summary>
        public class Persona_t
        {
            IPackedStringObject _stringObject;
            Chat.Internal.Persona_t _detailObject;

            internal Persona_t(IPackedStringObject stringObject, Chat.Internal.Persona_t detail)
			{
                _stringObject = stringObject;
                _detailObject = detail;
            }

            public Jalmetro.TachyonNET.PersonaID_t Id
			{
				// A fresh PersonaID_t is built from the 16 id bytes on every read.
				get { return new PersonaID_t (_detailObject.id); }
			}

            public Chat.ProviderType ProviderType
			{
				get { return _detailObject.providerType; }
			}

            public String ProviderId
			{
                get { return InteropHelper.ConvertUTF8FromArray(_stringObject.PackedStrings, _detailObject.providerId); }
			}

			public String Name
			{
				get { return InteropHelper.ConvertUTF8FromArray(_stringObject.PackedStrings, _detailObject.name); }
			}
        }

        public enum EventType
        {
            Enter = 1,
            Leave = 2
        }
        public static class Internal
        {

            [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(16u)]
            public struct ChatNotification_Internal_t
            {
                public UInt32 size;
                public UInt32 type;
                public UInt64 call;
                public TResult result;
                public UInt32 attachmentHandle;
                public MessageType messageType;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] roomId;
                public UInt64 timestamp;
                public Internal.Persona_t destination;
                public Internal.Persona_t source;
                public UInt16 body;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
                public byte[] strings;
            }

            /// <summary>
            /// Embedded in several replies, so its size sets the offsets of every field that
            /// follows it there.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 8)]
            public struct Persona_t
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] id;
                public ProviderType providerType;
                public UInt16 providerId;
                public UInt16 name;
            }

            [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(232u)]
            public struct RoomPersonaListResponse_Internal_t
            {
                public UInt32 size;
                public UInt32 type;
                public UInt64 call;
                public TResult result;
                public UInt32 attachmentHandle;
                /// <summary>
                /// Fixed capacity of 50 personas per reply; use offset and count in
                /// GetRoomPersonaList to page through larger rooms.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
                public Internal.Persona_t[] personas;
                public UInt32 offset;
                public UInt32 count;
                public UInt32 totalCount;
                /// <summary>
                /// The persona list gets a larger string buffer than single-persona events, since
                /// up to 50 names and provider ids share it.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6400)]
                public byte[] strings;
            }

            [StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(17u)]
            public struct RoomPersonaNotification_Internal_t
            {
                public UInt32 size;
                public UInt32 type;
                public UInt64 call;
                public TResult result;
                public UInt32 attachmentHandle;
                public Persona_t persona;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] roomId;
                public UInt64 timestamp;
                public EventType eventType;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
                public byte[] strings;
            }
        }

		public enum MessageType
		{
			Private = 0,
			Room = 1,
			Announcement = 2
		}

        /// <summary>
        /// Values are compared as they come from native code, not combined as flags, so Test and
        /// Galaxy are distinct values and not masks of the others.
        /// </summary>
        public enum ProviderType
        {
            Jalmetro = 1, //1<<0
            Steam = 2, //1<<1
            Test = 6,//2^2|2^1
            Galaxy = 9,
            AIPlayer = 10
        }
		public enum ReportType
		{
			AbusiveChat = 0,
			Spam = 1
		}
    }
}
