using System;
using System.Threading.Tasks;
using EscalationBrowser;
using Jalmetro.TachyonNET;
using Xunit;

namespace Jalmetro.TachyonNET.Tests
{
    [Collection("Tachyon")]
    public class ConnectTests
    {
        private readonly TachyonFixture fixture;

        public ConnectTests(TachyonFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public async Task Start_up_reads_the_identity_signs_in_and_connects()
        {
            var identity = await Tachyon.GetTachyonServerIdentity().RunAsTask<ServerIdentityResponse_t>();
            Assert.Equal("Jalmetro EscalationBrowser 1.0.0.0", identity.identity);
            Assert.Equal(Environment.GetEnvironmentVariable("TACHYON_URL") ?? "localhost", identity.url);

            Guid personaId = await fixture.ConnectAsync();
            Assert.NotEqual(Guid.Empty, personaId);
        }

        [Fact]
        public async Task A_call_that_was_not_made_faults_at_once()
        {
            Tachyon.Shutdown();
            try
            {
                await Assert.ThrowsAsync<TachyonAPICallInvalidException>(() => Tachyon.GetTachyonServerIdentity().RunAsTask<ServerIdentityResponse_t>());
            }
            finally
            {
                fixture.Initialize();
            }
        }

        [Fact]
        public async Task A_reply_that_is_not_OK_faults_with_the_reply()
        {
            var emptyTicket = await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<AuthenticateResponse_t>>(
                () => Tachyon.SteamAuthenticate(TachyonFixture.SteamId, new byte[0], 0).RunAsTask<AuthenticateResponse_t>());
            Assert.Equal(TResult.InvalidParameter, emptyTicket.Response.result);
        }

        [Fact]
        public async Task Chat_needs_a_signed_in_persona_and_a_persistent_connection()
        {
            Guid roomId = Chat.GetCrossOverProductMetaRoomId(0, 2641);
            Tachyon.Shutdown();
            fixture.Initialize();
            var signedOut = await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<Chat.JoinRoomResponse_t>>(() => Chat.JoinRoom(roomId).RunAsTask<Chat.JoinRoomResponse_t>());
            Assert.Equal(TResult.NotAuthenticated, signedOut.Response.result);

            await fixture.ConnectAsync();
            await Tachyon.ClosePersistentConnection().RunAsTask<PersistentConnectionResponse_t>();
            var closed = await Assert.ThrowsAsync<TachyonAPICallResultNotOkException<Chat.JoinRoomResponse_t>>(() => Chat.JoinRoom(roomId).RunAsTask<Chat.JoinRoomResponse_t>());
            Assert.Equal(TResult.NotConnected, closed.Response.result);
        }
    }
}
