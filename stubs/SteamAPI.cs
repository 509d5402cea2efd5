// Stand-in for the core of the Steamworks API (Steamworks.NET's Steamworks namespace) as src/ calls
// it: the id types, call results, callbacks, the start and the callback pump. It is not the Steam
// client: one local user is signed in and every service keeps its state in this process.
using System;
using System.Collections.Generic;

namespace Steamworks {

    public enum EResult {
        k_EResultOK = 1,
    }

    public struct CSteamID : IEquatable<CSteamID> {
        public ulong m_SteamID;

        public CSteamID(ulong steamID) {
            m_SteamID = steamID;
        }

        public static explicit operator CSteamID(ulong steamID) {
            return new CSteamID(steamID);
        }

        public static bool operator ==(CSteamID a, CSteamID b) {
            return a.m_SteamID == b.m_SteamID;
        }

        public static bool operator !=(CSteamID a, CSteamID b) {
            return a.m_SteamID != b.m_SteamID;
        }

        public bool Equals(CSteamID other) {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object obj) {
            return obj is CSteamID other && Equals(other);
        }

        public override int GetHashCode() {
            return m_SteamID.GetHashCode();
        }
    }

    public struct SteamAPICall_t {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t();
        public ulong m_SteamAPICall;
    }

    public struct HAuthTicket {
        public static readonly HAuthTicket Invalid = new HAuthTicket();
        public uint m_HAuthTicket;
    }

    public struct SteamLeaderboard_t {
        public ulong m_SteamLeaderboard;
    }

    public static class SteamAPI {

        // The first individual account of the public universe.
        private const ulong DefaultUser = 76561197960265729;

        private static readonly Queue<Action> pending = new Queue<Action>();
        private static readonly Dictionary<ulong, ICallResult> boundCalls = new Dictionary<ulong, ICallResult>();
        private static ulong lastCall;

        /// <summary>
        /// The signed-in user; none before Init.
        /// </summary>
        internal static CSteamID User { get; private set; }

        /// <summary>
        /// Signs in the local user: the id in the STEAM_USER_ID setting, else a default account.
        /// </summary>
        public static bool Init() {
            User = new CSteamID(ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out ulong id) ? id : DefaultUser);
            return true;
        }

        /// <summary>
        /// Delivers what was raised before this call, in order; what the handlers raise waits for the
        /// next frame.
        /// </summary>
        public static void RunCallbacks() {
            for(int count = pending.Count; count > 0; count--) {
                pending.Dequeue()();
            }
        }

        /// <summary>
        /// Raises a callback as the Steam client does on its own, such as a friend's join request.
        /// </summary>
        public static void RaiseCallback<T>(T callback) {
            Post(() => Callback<T>.Dispatch(callback));
        }

        internal static void Post(Action action) {
            pending.Enqueue(action);
        }

        internal static SteamAPICall_t NewCall() {
            return new SteamAPICall_t { m_SteamAPICall = ++lastCall };
        }

        /// <summary>
        /// Starts a call that answers at the next RunCallbacks.
        /// </summary>
        internal static SteamAPICall_t Call<T>(T answer) {
            SteamAPICall_t call = NewCall();
            Answer(call, answer);
            return call;
        }

        internal static void Answer<T>(SteamAPICall_t call, T answer) {
            Post(() => {
                // A call no CallResult is bound to any more is dropped.
                if(boundCalls.TryGetValue(call.m_SteamAPICall, out ICallResult callResult)) {
                    boundCalls.Remove(call.m_SteamAPICall);
                    callResult.Complete(answer);
                }
            });
        }

        internal static void Bind(SteamAPICall_t call, ICallResult callResult) {
            boundCalls[call.m_SteamAPICall] = callResult;
        }

        internal static void Unbind(SteamAPICall_t call, ICallResult callResult) {
            if(boundCalls.TryGetValue(call.m_SteamAPICall, out ICallResult bound) && bound == callResult) {
                boundCalls.Remove(call.m_SteamAPICall);
            }
        }
    }

    internal interface ICallResult {
        void Complete(object answer);
    }

    /// <summary>
    /// Gets the answer of the one call it is bound to.
    /// </summary>
    public sealed class CallResult<T> : ICallResult {

        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;
        private SteamAPICall_t call;

        public static CallResult<T> Create(APIDispatchDelegate func = null) {
            return new CallResult<T> { func = func };
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) {
            if(func != null) {
                this.func = func;
            }
            // Binding to a new call drops the earlier pending one.
            SteamAPI.Unbind(call, this);
            call = hAPICall;
            SteamAPI.Bind(call, this);
        }

        void ICallResult.Complete(object answer) {
            call = SteamAPICall_t.Invalid;
            // An answer of another type is one the stand-in failed to carry.
            func?.Invoke(answer is T param ? param : default, !(answer is T));
        }
    }

    /// <summary>
    /// Gets every broadcast of its type.
    /// </summary>
    public sealed class Callback<T> {

        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> live = new List<Callback<T>>();
        private DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func) {
            Callback<T> callback = new Callback<T> { func = func };
            live.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param) {
            foreach(Callback<T> callback in live.ToArray()) {
                callback.func(param);
            }
        }
    }
}
