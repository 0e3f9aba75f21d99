/*
 * Declares the managed entry points into the native tachyon_api library, one static extern per
 * Cdecl export, grouped by comments into startup, authentication, profiles, callbacks, alerts,
 * attachments, matchmaking, match reporting, leaderboards, chat, server hosting and storage. The
 * class has no instance fields, so callers only pass arguments and read results. Each function
 * returns either a TResult status or a UInt64; UInt64 is also the type of the apiCall argument
 * that RegisterCallResult takes. Text mostly goes through the custom marshaler named in each
 * MarshalType, and identifiers travel as 16-byte arrays. Three nested structs are passed by ref to
 * the storage calls, and their field order must match the native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalmetro.TachyonNET
{
    /// <summary>
    /// Holds only static members: one constant, the extern declarations, an empty method and three
    /// structs. Every member is reached through the type name, never through an instance.
    /// </summary>
    internal class NativeInterop
    {
        /// <summary>
        /// Library name given without an extension. The runtime adds the platform's file naming
        /// when it resolves the name. That happens on the first call to any extern in this class,
        /// so a missing library shows up at that call as DllNotFoundException rather than when the
        /// assembly loads.
        /// </summary>
        internal const string TachyonDLL = "tachyon_api";

        /// <summary>
        /// Takes the version as one string. InitializeEx below takes it as four integers plus a
        /// suffix string. Both return TResult, so success or failure is known when the call
        /// returns. Every string goes through the custom marshaler named in MarshalType, and [In]
        /// means nothing is copied back into the managed strings.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult Initialize(
            UInt32 tachyon_product_id,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string company,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string game,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string version,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string configFile);

        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult InitializeEx(
            UInt32 tachyon_product_id,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string company,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string game,
            Int32 version_major,
            Int32 version_minor,
            Int32 version_revision,
            Int32 version_build,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string version_suffix,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string configFile);

        /// <summary>
        /// Declared void with no parameters, so no status from this call can reach managed code.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Shutdown();

        /// <summary>
        /// Returns only a TResult status. The path string uses the same custom marshaler as the
        /// other text arguments.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetCachePath(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string path);

        /// <summary>
        /// Has no parameters and no result, so nothing it produces comes back through this call
        /// itself.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RunCallbacks();

        /// <summary>
        /// Unlike the Initialize functions, this returns a UInt64 rather than a TResult, even
        /// though it also takes a single version string.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SetCompatibilityVersion(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string version);


        // Authentication Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SteamAuthenticate(UInt64 steamId, byte[] ticket, UInt32 size);

        /// <summary>
        /// Same shape as SteamAuthenticate just above. The byte array is pinned and passed as a
        /// pointer, and size tells native code how many bytes to read from it. Keep size no larger
        /// than ticket.Length, or the read runs past the array.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GalaxyAuthenticate(UInt64 galaxyId, byte[] ticket, UInt32 size);

        /// <summary>
        /// Takes only the account id and no ticket. It still returns a UInt64, like the
        /// ticket-based variant.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 TryCachedSteamAuthenticate(UInt64 steamId);

        /// <summary>
        /// Galaxy counterpart of TryCachedSteamAuthenticate, with the same id-only signature and
        /// UInt64 result.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 TryCachedGalaxyAuthenticate(UInt64 galaxyId);


        /// <summary>
        /// Takes no arguments and returns a UInt64, like the authentication calls above.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 CreatePersistentConnection();


        /// <summary>
        /// Has the same signature as CreatePersistentConnection: no arguments and a UInt64 result.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ClosePersistentConnection();


        // Profile Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyProfile();

        /// <summary>
        /// Takes no identifier, unlike GetPersona below, which needs a 16-byte persona id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyPersona();

        /// <summary>
        /// SizeConst = 16 declares the identifier as exactly 16 bytes. Pass an array of that
        /// length; native code reads that many bytes from the pinned array.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetPersona(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] guid);

        /// <summary>
        /// Looks a persona up from a platform account id, passed as an unsigned 64-bit value.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 FindPersonaForSteamId(UInt64 steamId);

        /// <summary>
        /// Galaxy counterpart of FindPersonaForSteamId, with the same UInt64 argument and result.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 FindPersonaForGalaxyId(UInt64 galaxyId);

        /// <summary>
        /// Takes the same UInt64 account id as FindPersonaForSteamId and returns a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetSteamProfileValidation(UInt64 steamId);

        /// <summary>
        /// Galaxy counterpart of GetSteamProfileValidation, with the same signature.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetGalaxyProfileValidation(UInt64 galaxyId);

        /// <summary>
        /// The single string argument goes through the custom marshaler. The call returns a UInt64
        /// rather than a TResult.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SetProfileEmail(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string email);

        /// <summary>
        /// Takes no arguments and returns a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SendValidationGiftEmail();

        /// <summary>
        /// This array has no [In] attribute, unlike the other 16-byte parameters. Because byte is
        /// blittable, the marshaler pins the array and passes its address, so any bytes native code
        /// writes land directly in the caller's array. Pass a 16-byte array. The call returns a
        /// TResult.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetPersonaId(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            byte[] guid);


        // Callback Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCallResult(IntPtr pCallback, UInt64 apiCall);

        /// <summary>
        /// Takes the same pointer-and-UInt64 pair as RegisterCallResult. The garbage collector does
        /// not track the IntPtr, so whatever it refers to must stay valid as long as native code
        /// may use it.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UnregisterCallResult(IntPtr pCallback, UInt64 apiCall);

        /// <summary>
        /// Keyed by a UInt32 callback id rather than by the UInt64 apiCall that RegisterCallResult
        /// uses.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCallback(IntPtr pCallback, UInt32 callbackId);

        /// <summary>
        /// Takes only the callback id and no pointer, so at most one pointer per id can be
        /// identified by this call.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void UnregisterCallback(UInt32 callbackId);


        // Alerts Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult RequestAlerts(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string language);


        // Attachment Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetMatchAttachment(
            UInt32 attachmentHandle,
            out IntPtr report,
            UInt32 version);

        /// <summary>
        /// Takes the same UInt32 handle type that GetMatchAttachment and the attribute getters
        /// take.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddAttachmentReference(UInt32 handle);

        /// <summary>
        /// Counterpart of AddAttachmentReference, with the same handle argument and TResult result.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult RemoveAttachmentReference(UInt32 handle);


        // Connection Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetTachyonServerIdentity();

        /// <summary>
        /// LogLevel is an enum, marshaled as its underlying integer value. Its numeric values must
        /// match the native side.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetLogCallbackLevel(LogLevel level);


        // EmailUI Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SuppressEmailUI();


        // Matchmaking Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddFilter(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string value);

        /// <summary>
        /// Same key/value shape as AddFilter just above. Both strings go through the custom
        /// marshaler, and only a TResult comes back.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddParameter(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string value);

        /// <summary>
        /// Add the opaque matchmaking data 
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddMatchData(
            [MarshalAs(UnmanagedType.LPArray)]
            byte[] data,
            UInt32 size);

        /// <summary>
        /// Takes the same five arguments as GetMatchmakerStatistics: a 16-byte league id, two
        /// strings, then the team layout. For two teams of three players pass teamCount 2 and
        /// playersPerTeam 3. This call returns a TResult, while the statistics query returns a
        /// UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult RequestMatch(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] league,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            UInt32 teamCount,
            UInt32 playersPerTeam);

        /// <summary>
        /// Get the number of games in the matchmaking queue and how many were added for the specified request descriptor
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMatchmakerStatistics(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] league,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            UInt32 teamCount,
            UInt32 playersPerTeam);

        /// <summary>
        /// The token is sent through the custom marshaler. The call returns a TResult.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult HostMatch(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string token);

        /// <summary>
        /// Takes no arguments and returns only a status.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AcceptMatch();

        /// <summary>
        /// Takes no arguments and returns only a status, like AcceptMatch.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult CancelMatchRequest();


        /// <summary>
        /// The declaration fixes only the widths: 64 bits for the provider id, 32 bits for the
        /// IPv4-sized host address and 16 bits for the port. The byte order of hostIp and hostPort
        /// has to match what native code expects.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetMatchConnectionInformation(
            UInt64 providerId,
            UInt32 hostIp,
            UInt16 hostPort);

        /// <summary>
        /// Same single-string shape as HostMatch, returning a TResult.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetToken(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string token);

        /// <summary>
        /// Pairs a type string with a 16-byte identifier. The identifier must be exactly 16 bytes.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetMatchIdentification(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string type,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] guid);

        /// <summary>
        /// MatchStatus is passed as its underlying integer, so its enum values must match the
        /// native definition.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetStatus(MatchStatus status);

        /// <summary>
        /// UnmanagedType.I1 sends the bool as one byte, 0 or 1. Without it the default marshaling
        /// is a four-byte Win32 BOOL, which would not match a one-byte native bool parameter.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetMatchRanked([MarshalAs(UnmanagedType.I1)]bool ranked);

        /// <summary>
        /// String-valued member of the match attribute setters. The Int and Float variants below
        /// share the key but take Int64 and double values.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddAttributeString(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string value);

        /// <summary>
        /// The value is a signed 64-bit integer and is passed by value.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddAttributeInt(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            Int64 value);

        /// <summary>
        /// The value is a 64-bit double and is passed by value.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddAttributeFloat(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            double value);

        // Player attribute methods
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetPlayerStatus(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            PlayerStatus status);

        /// <summary>
        /// Same as AddAttributeString but scoped to one player. The 16-byte persona id comes first.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddPlayerAttributeString(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string value);

        /// <summary>
        /// Player-scoped counterpart of AddAttributeInt, with the persona id placed before the key.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddPlayerAttributeInt(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            Int64 value);

        /// <summary>
        /// Player-scoped counterpart of AddAttributeFloat, with the same argument order as the
        /// other player setters.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult AddPlayerAttributeFloat(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key,
            double value);

        // Transmit match state
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 Transmit();

        // Get Match Result for completed match
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMatchDetail(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] guid);

        // Get information about the given persona's last match on the given ladder.
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetLastMatchDetail(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] persona,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] ladder);

        /// <summary>
        /// keys is a raw pointer that the caller prepares. values is written by native code as a
        /// pointer into native memory, so read it with Marshal methods rather than as a managed
        /// array. count is passed by reference, so native code can read the caller's value and
        /// write a new one back. Read the result only after the call returns a status.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetAttributesInt(
            UInt32 attachmentHandle,
            IntPtr keys,
            out IntPtr values,
            ref UInt32 count);

        /// <summary>
        /// Same pattern as GetAttributesInt: caller-prepared keys, a native pointer returned in
        /// values, and count passed by reference.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetAttributesFloat(
            UInt32 attachmentHandle,
            IntPtr keys,
            out IntPtr values,
            ref UInt32 count);

        /// <summary>
        /// Unlike the Int and Float getters, values is passed in by value rather than as out.
        /// Native code does not hand back a new pointer here; it works with whatever address the
        /// caller supplies, and count is still in/out.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetAttributesString(
            UInt32 attachmentHandle,
            IntPtr keys,
            IntPtr values,
            ref UInt32 count);

        /// <summary>
        /// Same as GetMatchAttachment plus an index that selects a player within the attachment.
        /// report is written back as a native pointer.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetMatchPlayerAttachment(
            UInt32 attachmentHandle,
            UInt32 index,
            out IntPtr report,
            UInt32 version);

        /// <summary>
        /// Player-indexed form of GetAttributesInt, with the index placed after the attachment
        /// handle.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetPlayerAttributesInt(
            UInt32 attachmentHandle,
            UInt32 index,
            IntPtr keys,
            out IntPtr values,
            ref UInt32 count);

        /// <summary>
        /// Player-indexed form of GetAttributesFloat, with the same pointer and count conventions.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetPlayerAttributesFloat(
            UInt32 attachmentHandle,
            UInt32 index,
            IntPtr keys,
            out IntPtr values,
            ref UInt32 count);

        /// <summary>
        /// Player-indexed form of GetAttributesString. values is again passed in by value, not
        /// returned as out.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetPlayerAttributesString(
            UInt32 attachmentHandle,
            UInt32 index,
            IntPtr keys,
            IntPtr values,
            ref UInt32 count);

        /// <summary>
        /// The player range comes first, then offset and count to select a slice of the list. All
        /// four are unsigned 32-bit values.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetActiveMatchList(
            UInt32 minPlayers,
            UInt32 maxPlayers,
            UInt32 offset,
            UInt32 count);

        /// <summary>
        /// Takes no arguments and returns a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetActiveMatchSummary();


        // Leaderboard Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult GetMatchList(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] ladderId,
            Int64 context,
            UInt32 offset,
            UInt32 count);

        /// <summary>
        /// Season-based page query. In this family offset is a signed Int32, so negative values are
        /// representable, while count is unsigned. GetMatchList above uses an unsigned offset and
        /// returns a TResult instead.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetLeaderboardPage(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] seasonId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Same as GetLeaderboardPage, except the season id is replaced by a gameType string. The
        /// same substitution marks every Current variant below.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetCurrentLeaderboardPage(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Season-based "My" variant, with the same argument list as GetLeaderboardPage.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyLeaderboardPage(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] seasonId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// "My" variant keyed by gameType instead of season id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyCurrentLeaderboardPage(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Friend-scoped page. Its arguments match GetLeaderboardPage exactly.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetFriendLeaderboardPage(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] seasonId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Friend-scoped page keyed by gameType rather than season id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetCurrentFriendLeaderboardPage(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Combines the My and Friend scopes, taking a season id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyFriendLeaderboardPage(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] seasonId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Combines the My and Friend scopes, keyed by gameType.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyCurrentFriendLeaderboardPage(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Adds a 16-byte persona id between the leaderboard type and the paging arguments. Both
        /// identifiers must be 16 bytes.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetPersonaLeaderboardPage(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] seasonId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// gameType-keyed form of GetPersonaLeaderboardPage, with the persona id in the same
        /// position.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetCurrentPersonaLeaderboardPage(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] personaId,
            Int32 offset,
            UInt32 count);

        /// <summary>
        /// Leaderboard.AvatarSize is passed as its underlying integer. The call returns a TResult,
        /// not a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SetAvatarSize(Leaderboard.AvatarSize size);

        /// <summary>
        /// Takes a single 16-byte match id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetMyMatchResultRanking(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] matchId);


        // ListLeaderboards Interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ListLeagues(UInt32 offset);

        /// <summary>
        /// The signatures form a chain: ListLeagues takes only an offset, ListSeasons takes a
        /// league id, and ListLeaderboards takes a season id. Each level needs a 16-byte id from
        /// the level above. None of them takes a count.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ListSeasons(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] leagueId,
            UInt32 offset);

        /// <summary>
        /// Next step after ListSeasons: takes a 16-byte season id and an offset.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ListLeaderboards(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] seasonId,
            UInt32 offset);

        /// <summary>
        /// Like ListLeaderboards, but keyed by league id plus a gameType string instead of a season
        /// id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ListActiveLeaderboards(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            [In]
            byte[] leagueId,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            UInt32 offset);


        // Score interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetInitialScore(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string gameType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string leaderboardType);

        //Chat interface
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SendChatMessage(
            Chat.MessageType type,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] target,
            Chat.ProviderType providerType,
            string providerId,
            string msg);

        /// <summary>
        /// The msg string has no MarshalAs attribute, so it uses DllImport's default string
        /// marshaling instead of the custom marshaler used elsewhere. The same holds for every
        /// string in the chat functions here.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SendPrivateChatMessage([MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] target, string msg);

        /// <summary>
        /// Same shape as SendPrivateChatMessage, but the 16-byte id names a room.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SendRoomChatMessage([MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] roomId, string msg);

        /// <summary>
        /// Addresses the recipient by a 64-bit platform id instead of a 16-byte persona id. msg
        /// again uses default string marshaling.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SendPrivateChatMessageGalaxy(ulong galaxyId, string msg);

        /// <summary>
        /// Counterpart of SendPrivateChatMessageGalaxy, with the same ulong id and message.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 SendPrivateChatMessageSteam(ulong steamId, string msg);

        /// <summary>
        /// Takes a single 16-byte room id and returns a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 JoinRoom(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] roomId);

        /// <summary>
        /// Same signature as JoinRoom.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 LeaveRoom(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] roomId);

        /// <summary>
        /// Adds offset and count paging to the room id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetRoomPersonaList(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] roomId,
            UInt32 offset,
            UInt32 count);

        /// <summary>
        /// Takes a single 16-byte persona id.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 MutePersona(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] personaId);

        /// <summary>
        /// Takes two 16-byte ids, persona then room; swapping them still compiles. reportType is an
        /// enum passed as an integer, and description uses default string marshaling.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ReportPersona(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] personaId,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] roomId,
            Chat.ReportType reportType,
            string description);

        // Server Methods
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 RegisterServer(
            [MarshalAs(UnmanagedType.I1)] bool localAgent
         );

        /// <summary>
        /// Takes no arguments and returns a TResult, while RegisterServer just above returns a
        /// UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult UnregisterServer();

        /// <summary>
        /// matches is a raw pointer and matchCount gives how many entries it covers. The caller
        /// builds that native block and keeps it allocated for the duration of the call.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult SendHeartbeat(
            IntPtr matches,
            UInt32 matchCount
            );

        /// <summary>
        /// Pairs a 16-byte match id with a reason string. The string goes through the custom
        /// marshaler.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult ReportMatchComplete(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)][In]
            byte[] guid,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string reason
            );

        /// <summary>
        /// Both enums are passed as their underlying integers, and the message goes through the
        /// custom marshaler.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern TResult LogServerMessage(
            Server.MessageLevel level,
            Server.MessageKeyword keyword,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string message
            );

        /// <summary>
        /// Takes no arguments and returns a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetAgentsAvailable();

        /// <summary>
        /// The struct is passed by reference. Because its bool field is marshaled as I1, it is not
        /// blittable, so the runtime builds a native copy for the call and copies it back
        /// afterward. The IntPtr fields are copied as raw addresses, so the memory they point to
        /// must stay valid during the call.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 UploadStorage(
            ref StorageUploadInfo_Internal_t info
        );

        /// <summary>
        /// Passed by reference. This struct also has an I1 bool, so it is copied to native layout
        /// and back rather than pinned.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 DownloadStorage(
            ref StorageDownloadInfo_Internal_t info
        );

        /// <summary>
        /// StorageFilters_Internal_t has only integer, enum and IntPtr fields, so it is blittable
        /// and the runtime can pass its address directly without a copy.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 ListStorageContents(
            ref StorageFilters_Internal_t filters
        );

        /// <summary>
        /// The key goes through the custom marshaler. The call returns a UInt64.
        /// </summary>
        [DllImport(TachyonDLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 GetGameProperty(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Jalmetro.TachyonNET.UTF8StringMarshaler")]
            [In]
            string key
        );

        /// <summary>
        /// Just an optimization to make sure .NET loads the appropriately named DLL 
        /// </summary>
        public static void TestIfPlatformSupported()
        {
        }

        #region Storage

        /// <summary>
        /// Sequential layout keeps the fields in declaration order, which must match the native
        /// struct. Pack = 8 caps alignment at 8 bytes, so in a 64-bit process each IntPtr field
        /// sits at an 8-byte boundary and padding may follow the smaller fields. Reordering or
        /// retyping a field shifts every offset after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct StorageUploadInfo_Internal_t
        {
            /// <summary>
            /// Set this to the marshaled size that Marshal.SizeOf reports for this struct. It
            /// differs between 32-bit and 64-bit processes because of the IntPtr fields.
            /// </summary>
            public UInt32 size; // Size of this structure
            /// <summary>
            /// Storage.StorageType is stored as its underlying integer, so its width affects the
            /// offsets of the fields after it.
            /// </summary>
            public Storage.StorageType type;
            /// <summary>
            /// Raw address, not a managed array. The struct neither owns nor frees the memory it
            /// points to.
            /// </summary>
            public IntPtr matchId;
            /// <summary>
            /// Raw pointer, not a managed string. The caller must place the text in native memory
            /// and keep it valid through the UploadStorage call.
            /// </summary>
            public IntPtr name;
            /// <summary>
            /// Enum stored as its underlying integer, so its width affects the offsets of the
            /// fields after it.
            /// </summary>
            public Storage.OnExistsOption onExists;
            /// <summary>
            /// UInt32 length field declared just before buffer. Keep it consistent with the data
            /// that buffer points to.
            /// </summary>
            public UInt32 bufferLength;
            /// <summary>
            /// Pointer to caller-owned memory. It is copied as an address only, so the bytes it
            /// refers to must outlive the call.
            /// </summary>
            public IntPtr buffer;
            /// <summary>
            /// Another raw pointer that the caller owns and frees.
            /// </summary>
            public IntPtr file;
            /// <summary>
            /// One-byte bool, matching the I1 convention used for the extern bool parameters. This
            /// field is also what makes the struct non-blittable.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool deleteOnUpload;
        }

        /// <summary>
        /// Same packing as the upload struct, but the field order differs: type follows the
        /// pointers here. Copy values between the two structs by field name, not by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct StorageDownloadInfo_Internal_t
        {
            /// <summary>
            /// As with the upload struct, the marshaled size changes with process bitness.
            /// </summary>
            public UInt32 size; // Size of this structure
            /// <summary>
            /// Raw pointer. The caller provides and later frees the memory behind it, as with the
            /// other IntPtr fields.
            /// </summary>
            public IntPtr matchId;
            public IntPtr personaId;
            public IntPtr storageId;
            public IntPtr name;
            /// <summary>
            /// Placed after the four pointers in this struct, unlike in
            /// StorageUploadInfo_Internal_t.
            /// </summary>
            public Storage.StorageType type;
            /// <summary>
            /// One-byte bool and the last field, so padding up to the 8-byte pack may follow it.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool returnStorageInMemory;
        }

        /// <summary>
        /// All fields are integers, enums or pointers, so this struct is blittable and is passed by
        /// address without a managed copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct StorageFilters_Internal_t
        {
            /// <summary>
            /// Marshal.SizeOf gives the value to store here. Like the other two structs, the size
            /// depends on pointer width.
            /// </summary>
            public UInt32 size; // Size of this structure
            public IntPtr matchId;
            public IntPtr personaId;
            /// <summary>
            /// Raw pointer. Text placed behind it must stay valid during ListStorageContents.
            /// </summary>
            public IntPtr name;
            public Storage.StorageType type;
            /// <summary>
            /// Unsigned 64-bit field. With Pack = 8 it is aligned to an 8-byte boundary, so padding
            /// may precede it after the enum field.
            /// </summary>
            public UInt64 startTimeLocal;
            public UInt64 endTimeLocal;
            /// <summary>
            /// offset and count together select a slice of the listing, like the paging arguments
            /// on the extern functions.
            /// </summary>
            public UInt32 offset;
            public UInt32 count;
        }
        #endregion
    }
}
