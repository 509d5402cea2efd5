/*
 * Keeps at most one Steamworks CallResult wrapper and one Callback wrapper per result type, in two
 * tables keyed by that type. Callers register a handler once and later attach API call handles to
 * it. Entries are never removed. The SteamAPICall_t extension reuses the wrapper for a type, or
 * creates one, and then binds the call to it.
 */
using System;
using System.Collections.Generic;
using Steamworks;

public static class MegaSteamCallManager {

	private static readonly Dictionary<Type, object> steamCallResults = new Dictionary<Type, object>();
	private static readonly Dictionary<Type, object> steamCallbacks = new Dictionary<Type, object>();

	/// <summary>
	/// Never replaces an existing entry, so a second registration for the same type returns false
	/// and its delegate is not used.
	/// </summary>
	private static bool TryCreateCallResult<T>(CallResult<T>.APIDispatchDelegate func) {
		if(CallResultExists<T>()) {
			return false;
		}
		steamCallResults.Add(typeof(T), new MegaSteamCallResult<T>(func));
		return true;
	}

	private static bool TryCreateCallResult<T>(CallResult<T>.APIDispatchDelegate func, out MegaSteamCallResult<T> steamCallResult) {
		if(CallResultExists<T>()) {
			steamCallResult = null;
			return false;
		}
		steamCallResults.Add(typeof(T), steamCallResult = new MegaSteamCallResult<T>(func));
		return true;
	}

	private static bool TryCreateCallback<T>(Callback<T>.DispatchDelegate func) {
		if(CallbackExists<T>()) {
			return false;
		}
		steamCallbacks.Add(typeof(T), new MegaSteamCallback<T>(func));
		return true;
	}

	public static bool CallResultExists<T>() {
		return steamCallResults.ContainsKey(typeof(T));
	}

	public static bool CallbackExists<T>() {
		return steamCallbacks.ContainsKey(typeof(T));
	}

	public static bool TryGetCallResult<T>(out MegaSteamCallResult<T> steamCallResult) {
		// Returns false with a null out value when nothing is registered for T.
		if(steamCallResults.TryGetValue(typeof(T), out object classObject) && classObject as MegaSteamCallResult<T> != null) {
			steamCallResult = (MegaSteamCallResult<T>)classObject;
			return true;
		}
		steamCallResult = null;
		return false;
	}

	public static bool TryGetCallback<T>(out MegaSteamCallback<T> steamCallback) {
		if(steamCallbacks.TryGetValue(typeof(T), out object classObject) && classObject as MegaSteamCallback<T> != null) {
			steamCallback = (MegaSteamCallback<T>)classObject;
			return true;
		}
		steamCallback = null;
		return false;
	}

	public static bool SetCallResult<T>(CallResult<T>.APIDispatchDelegate func = null) {
		return TryCreateCallResult(func);
	}

	/// <summary>
	/// An invalid handle returns false and leaves the table unchanged. Otherwise the handle goes to
	/// the wrapper for T together with func, which may be null, in which case the wrapper's
	/// existing delegate receives the result.
	/// </summary>
	public static bool SetCallResult<T>(this SteamAPICall_t steamAPICall_T, CallResult<T>.APIDispatchDelegate func = null) {
		if(steamAPICall_T.IsInvalid()) {
			return false;
		}

		if(TryGetCallResult(out MegaSteamCallResult<T> steamCallResult) || TryCreateCallResult(func, out steamCallResult)) {
			steamCallResult.Set(steamAPICall_T, func);
			return true;
		}
		return false;
	}

	public static bool SetCallback<T>(Callback<T>.DispatchDelegate func) {
		return TryCreateCallback(func);
	}
}
