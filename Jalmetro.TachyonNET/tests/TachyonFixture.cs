using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using EscalationBrowser;
using Jalmetro.TachyonNET;
using Xunit;

namespace Jalmetro.TachyonNET.Tests
{
    /// <summary>
    /// Initializes Tachyon with a config file of game properties and pumps its callbacks on a
    /// thread of its own, as EscalationBrowser's App does.
    /// </summary>
    public sealed class TachyonFixture : IDisposable
    {
        public const ulong SteamId = 76561197960265729;
        private readonly string configFile = Path.GetTempFileName();
        private volatile bool stopThread;

        public TachyonFixture()
        {
            File.WriteAllText(configFile, "season=4\nregion=Europe\n");
            Initialize();
            new Thread(() => { while (!stopThread) { Tachyon.RunCallbacks(); Thread.Sleep(5); } }) { IsBackground = true }.Start();
        }

        public void Initialize()
        {
            Assert.Equal(TResult.OK, Tachyon.Initialize(26410, "Jalmetro", "EscalationBrowser", new Version("1.0.0.0"), configFile));
        }

        /// <summary>
        /// Signs in through Steam and opens the persistent connection, as App's start-up does.
        /// </summary>
        public async Task<Guid> ConnectAsync()
        {
            byte[] ticket = new byte[] { 1, 2, 3, 4 };
            var authResponse = await Tachyon.SteamAuthenticate(SteamId, ticket, (uint)ticket.Length).RunAsTask<AuthenticateResponse_t>();
            await Tachyon.CreatePersistentConnection().RunAsTask<PersistentConnectionResponse_t>();
            return Guid.Parse(authResponse.personaId.ToString());
        }

        public void Dispose()
        {
            stopThread = true;
            Tachyon.Shutdown();
            File.Delete(configFile);
        }
    }

    /// <summary>
    /// The native library's state is per process, so every test shares one fixture, one at a time.
    /// </summary>
    [CollectionDefinition("Tachyon")]
    public class TachyonCollection : ICollectionFixture<TachyonFixture>
    {
    }

    /// <summary>
    /// Collects the notifications of one callback id while it is alive.
    /// </summary>
    public sealed class Listener<T> where T : new()
    {
        private readonly Channel<T> received = Channel.CreateUnbounded<T>();
        private readonly Callback<T> callback;

        public Listener()
        {
            callback = new Callback<T>(msg => received.Writer.TryWrite(msg));
        }

        public Task<T> NextAsync()
        {
            return received.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// The reply of the chat calls that the library gives no reply type: the header alone.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ChatReply_t
    {
        public UInt32 size;
        public UInt32 type;
        public UInt64 call;
        public TResult result;
        public UInt32 attachmentHandle;
    }
}
