using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EscalationBrowser;

namespace Jalmetro.TachyonNET.Example
{
    /// <summary>
    /// Signs in through Steam, chats in the crossover room that EscalationBrowser's chat window
    /// joins, and prints the game properties, pumping Tachyon.RunCallbacks on a thread of its own
    /// as EscalationBrowser does. Usage: CONFIG_FILE MESSAGE
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// No Steam API is initialised here. This id and the fixed ticket below are sent as they
        /// are.
        /// </summary>
        private const ulong SteamId = 76561197960265729;
        /// <summary>
        /// volatile because the pump thread reads it in a loop while the main flow sets it.
        /// </summary>
        private static volatile bool stopThread;

        public static async Task<int> Main(string[] args)
        {
            // Exit codes: 2 for wrong arguments, 1 when Tachyon fails to initialise, and 0 on
            // success.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: CONFIG_FILE MESSAGE");
                return 2;
            }
            TResult initialized = Tachyon.Initialize(26410, "Jalmetro", "TachyonNET Example", new Version("1.0.0.0"), args[0]);
            if (initialized != TResult.OK)
            {
                Console.Error.WriteLine("Tachyon failed to initialize: {0}", initialized);
                return 1;
            }
            // A background thread, so it cannot keep the process alive. It pumps every 10 ms, more
            // often than the app's 100 ms.
            new Thread(() => { while (!stopThread) { Tachyon.RunCallbacks(); Thread.Sleep(10); } }) { IsBackground = true }.Start();
            try
            {
                var identity = await Tachyon.GetTachyonServerIdentity().RunAsTask<ServerIdentityResponse_t>();
                Console.WriteLine("Connected to Tachyon: {0} at {1}", identity.identity, identity.url);
                byte[] ticket = new byte[] { 1, 2, 3, 4 };
                var auth = await Tachyon.SteamAuthenticate(SteamId, ticket, (uint)ticket.Length).RunAsTask<AuthenticateResponse_t>();
                Console.WriteLine("Tachyon PersonaId: {0}", auth.personaId);
                await Tachyon.CreatePersistentConnection().RunAsTask<PersistentConnectionResponse_t>();

                var received = new TaskCompletionSource<Chat.ChatNotification_t>();
                // Registered before the join and the send so the reply cannot be missed.
                // TrySetResult is used because later messages call it again, and a second
                // SetResult would throw. The first message from any sender completes it.
                var chatCallback = Chat.RegisterForChatCallbacks(msg => received.TrySetResult(msg));
                var join = await Chat.JoinRoom(Chat.GetCrossOverProductMetaRoomId(0, 2641)).RunAsTask<Chat.JoinRoomResponse_t>();
                Console.WriteLine("Joined Room: {0}, id: {1}", join.roomName, join.roomId);
                Console.WriteLine(join.messageOfTheDay);
                var personas = await Chat.GetRoomPersonaList(join.roomId, 0, 10).RunAsTask<Chat.RoomPersonaListResponse_t>();
                Console.WriteLine("Room Count: {0}, players: {1}", personas.TotalCount, string.Join(", ", personas.Personas.Select(p => p.ProviderId)));

                Chat.SendRoomChatMessage(join.roomId, args[1]);
                // Waits with no timeout.
                var message = await received.Task;
                Console.WriteLine("{0}: {1}", message.source.ProviderId, message.body);
                // Keeps the registration reachable until the message has been read.
                GC.KeepAlive(chatCallback);

                var properties = await GameProperty.GetAllGameProperties().RunAsTask<GameProperty.GetGamePropertyResponse_t>();
                foreach (var item in properties.Items)
                    Console.WriteLine("{0} = {1}", item.Key, item.Value);

                Chat.LeaveRoom(join.roomId);
                await Tachyon.ClosePersistentConnection().RunAsTask<PersistentConnectionResponse_t>();
                return 0;
            }
            finally
            {
                // Runs on success and when any await throws.
                stopThread = true;
                Tachyon.Shutdown();
            }
        }
    }
}
