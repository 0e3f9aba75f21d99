using System;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Start-up, the callback pump, and the connection to the Tachyon service.
    /// </summary>
    public static class Tachyon
    {
        public static TResult Initialize(uint productId, string company, string game, Version version, string configFile)
        {
            NativeInterop.TestIfPlatformSupported();
            return NativeInterop.Initialize(productId, company, game, version.ToString(), configFile);
        }

        /// <summary>
        /// Fires the call results and callbacks whose replies have arrived, on the calling thread.
        /// </summary>
        public static void RunCallbacks()
        {
            NativeInterop.TestIfPlatformSupported();
            NativeInterop.RunCallbacks();
        }

        public static void Shutdown()
        {
            NativeInterop.TestIfPlatformSupported();
            NativeInterop.Shutdown();
        }

        public static TachyonAPICall_t GetTachyonServerIdentity()
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.GetTachyonServerIdentity());
        }

        public static TachyonAPICall_t SteamAuthenticate(ulong steamId, byte[] ticket, uint size)
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.SteamAuthenticate(steamId, ticket, size));
        }

        public static TachyonAPICall_t CreatePersistentConnection()
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.CreatePersistentConnection());
        }

        public static TachyonAPICall_t ClosePersistentConnection()
        {
            NativeInterop.TestIfPlatformSupported();
            return new TachyonAPICall_t(NativeInterop.ClosePersistentConnection());
        }
    }
}
