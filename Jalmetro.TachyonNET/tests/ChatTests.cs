using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EscalationBrowser;
using Jalmetro.TachyonNET;
using Xunit;
using static Jalmetro.TachyonNET.Chat;

namespace Jalmetro.TachyonNET.Tests
{
    [Collection("Tachyon")]
    public class ChatTests
    {
        private readonly TachyonFixture fixture;

        public ChatTests(TachyonFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task The_chat_window_joins_lists_talks_and_leaves()
        {
            Guid personaId = await fixture.ConnectAsync();
            var chat = new Listener<ChatNotification_t>();
            var roomPersonas = new Listener<RoomPersonaNotification_t>();

            Guid roomId = Chat.GetCrossOverProductMetaRoomId(0, 2641);
            var joinResponse = await Chat.JoinRoom(roomId).RunAsTask<JoinRoomResponse_t>();
            Assert.Equal(roomId, joinResponse.roomId);
            Assert.NotEmpty(joinResponse.roomName);
            Assert.NotEmpty(joinResponse.messageOfTheDay);
            var enter = await roomPersonas.NextAsync();
            Assert.Equal((EventType.Enter, personaId), (enter.eventType, Guid.Parse(enter.persona.Id.ToString())));

            var personaListResponse = await Chat.GetRoomPersonaList(joinResponse.roomId, 0, 10).RunAsTask<RoomPersonaListResponse_t>();
            Assert.Equal(1u, personaListResponse.TotalCount);
            var persona = Assert.Single(personaListResponse.Personas);
            Assert.Equal((personaId, ProviderType.Steam, TachyonFixture.SteamId.ToString()), (Guid.Parse(persona.Id.ToString()), persona.ProviderType, persona.ProviderId));

            await Chat.SendRoomChatMessage(roomId, "Grüße, 世界").RunAsTask<ChatReply_t>();
            var message = await chat.NextAsync();
            Assert.Equal((MessageType.Room, roomId, "Grüße, 世界"), (message.messageType, message.roomId, message.body));
            Assert.Equal(TachyonFixture.SteamId.ToString(), message.source.ProviderId);

            await Chat.LeaveRoom(roomId).RunAsTask<ChatReply_t>();
            var leave = await roomPersonas.NextAsync();
            Assert.Equal((EventType.Leave, personaId), (leave.eventType, Guid.Parse(leave.persona.Id.ToString())));
            await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<ChatReply_t>>(() => Chat.SendRoomChatMessage(roomId, "gone").RunAsTask<ChatReply_t>());
        }

        [Fact]
        public async Task A_private_message_reaches_its_persona()
        {
            Guid personaId = await fixture.ConnectAsync();
            var chat = new Listener<ChatNotification_t>();

            await Chat.SendPrivateChatMessage(personaId, "by persona").RunAsTask<ChatReply_t>();
            await Chat.SendPrivateChatMessageSteam(TachyonFixture.SteamId, "by Steam id").RunAsTask<ChatReply_t>();
            await Chat.SendChatMessage(MessageType.Private, Guid.Empty, ProviderType.Steam, TachyonFixture.SteamId.ToString(), "by type").RunAsTask<ChatReply_t>();
            foreach (string body in new[] { "by persona", "by Steam id", "by type" })
            {
                var message = await chat.NextAsync();
                Assert.Equal((MessageType.Private, body), (message.messageType, message.body));
                Assert.Equal(personaId, Guid.Parse(message.destination.Id.ToString()));
            }

            var unknown = await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<ChatReply_t>>(() => Chat.SendPrivateChatMessage(Guid.NewGuid(), "nobody").RunAsTask<ChatReply_t>());
            Assert.Equal(TResult.NotFound, unknown.Response.result);
        }

        [Fact]
        public async Task Mute_and_report_answer_for_a_known_persona_only()
        {
            Guid personaId = await fixture.ConnectAsync();
            Guid roomId = Chat.GetCrossOverProductMetaRoomId(0, 2641);

            await Chat.MutePersona(personaId).RunAsTask<ChatReply_t>();
            await Chat.ReportPersona(personaId, roomId, ReportType.Spam, "spam").RunAsTask<ChatReply_t>();
            await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<ChatReply_t>>(() => Chat.MutePersona(Guid.NewGuid()).RunAsTask<ChatReply_t>());
            await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<ChatReply_t>>(() => Chat.ReportPersona(Guid.NewGuid(), roomId, ReportType.AbusiveChat, "abuse").RunAsTask<ChatReply_t>());
        }

        [Fact]
        public void Meta_room_ids_hold_kind_product_and_id()
        {
            Assert.Equal("00000001-0000-0005-0000-000000000000", Chat.GetGlobalMetaRoomId(5).ToString());
            Assert.Equal("00000002-0000-0005-0000-000000000000", Chat.GetProductMetaRoomId(5).ToString());
            Assert.Equal("00000003-0a51-0000-0000-000000000000", Chat.GetCrossOverProductMetaRoomId(0, 2641).ToString());
        }

        /// <summary>
        /// A reopened chat window registers anew; the old window's dropped Callback must not take
        /// the new one's registration with it.
        /// </summary>
        [Fact]
        public async Task A_dropped_callback_leaves_the_one_that_replaced_it()
        {
            Guid personaId = await fixture.ConnectAsync();
            RegisterAndDrop();
            var chat = new Listener<ChatNotification_t>();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            await Chat.SendPrivateChatMessage(personaId, "still here").RunAsTask<ChatReply_t>();
            Assert.Equal("still here", (await chat.NextAsync()).body);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterAndDrop()
        {
            Chat.RegisterForChatCallbacks(msg => { });
        }
    }
}
