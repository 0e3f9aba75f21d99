// Stand-in for Steam's managed API (the Steamworks namespace), which no package registry serves;
// Steam itself is a sign-in service. A plain signed-in Steam user with just the members that
// EscalationBrowser's App uses. The user's id and name are the environment variables STEAM_ID and
// STEAM_NAME; with no id set nobody is signed in and the id is 0. An encrypted app ticket is made
// from the user's id and the data passed in, and its response comes on the next RunCallbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint appId)
        {
            m_AppId = appId;
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong steamId)
        {
            m_SteamID = steamId;
        }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong call)
        {
            m_SteamAPICall = call;
        }

        public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b)
        {
            return a.m_SteamAPICall == b.m_SteamAPICall;
        }

        public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is SteamAPICall_t && this == (SteamAPICall_t)obj;
        }

        public override int GetHashCode()
        {
            return m_SteamAPICall.GetHashCode();
        }
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public struct EncryptedAppTicketResponse_t
    {
        public EResult m_eResult;
    }

    public static class SteamAPI
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<ulong, object> responses = new Dictionary<ulong, object>();
        private static readonly Dictionary<ulong, Action<object>> callResults = new Dictionary<ulong, Action<object>>();
        private static ulong lastCall;

        /// <summary>
        /// The program is always started as Steam wants it, so it never has to restart.
        /// </summary>
        public static bool RestartAppIfNecessary(AppId_t appId)
        {
            return false;
        }

        public static bool Init()
        {
            return true;
        }

        /// <summary>
        /// Hands each response whose CallResult is set to it, on the calling thread.
        /// </summary>
        public static void RunCallbacks()
        {
            var ready = new List<KeyValuePair<Action<object>, object>>();
            lock (gate)
            {
                foreach (ulong call in responses.Keys.Where(callResults.ContainsKey).ToList())
                {
                    ready.Add(new KeyValuePair<Action<object>, object>(callResults[call], responses[call]));
                    responses.Remove(call);
                    callResults.Remove(call);
                }
            }
            foreach (var callResult in ready)
                callResult.Key(callResult.Value);
        }

        public static void Shutdown()
        {
            lock (gate)
            {
                responses.Clear();
                callResults.Clear();
            }
        }

        internal static SteamAPICall_t Respond(object response)
        {
            lock (gate)
            {
                responses[++lastCall] = response;
                return new SteamAPICall_t(lastCall);
            }
        }

        internal static void SetCallResult(SteamAPICall_t call, Action<object> callResult)
        {
            lock (gate)
                callResults[call.m_SteamAPICall] = callResult;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return Environment.GetEnvironmentVariable("STEAM_NAME") ?? "";
        }
    }

    public static class SteamUser
    {
        private static byte[] encryptedAppTicket;

        public static CSteamID GetSteamID()
        {
            ulong steamId;
            return new CSteamID(ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_ID"), out steamId) ? steamId : 0);
        }

        public static SteamAPICall_t RequestEncryptedAppTicket(byte[] pDataToInclude, int cbDataToInclude)
        {
            encryptedAppTicket = BitConverter.GetBytes(GetSteamID().m_SteamID).Concat(pDataToInclude.Take(cbDataToInclude)).ToArray();
            return SteamAPI.Respond(new EncryptedAppTicketResponse_t { m_eResult = EResult.k_EResultOK });
        }

        /// <summary>
        /// Copies the last requested ticket into pTicket; false when there is none or it doesn't fit.
        /// </summary>
        public static bool GetEncryptedAppTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            byte[] ticket = encryptedAppTicket;
            pcbTicket = 0;
            if (ticket == null || ticket.Length > cbMaxTicket)
                return false;
            Array.Copy(ticket, pTicket, ticket.Length);
            pcbTicket = (uint)ticket.Length;
            return true;
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T response, bool ioFailure);

        public void Set(SteamAPICall_t call, APIDispatchDelegate func)
        {
            SteamAPI.SetCallResult(call, response => func((T)response, false));
        }
    }
}
