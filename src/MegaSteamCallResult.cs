/*
 * Owns one Steamworks CallResult, created with its handler at construction; Set binds a pending
 * API call to it and can pass a replacement handler.
 */
using Steamworks;

public class MegaSteamCallResult<T> {

	protected CallResult<T> callResult;

	public MegaSteamCallResult(CallResult<T>.APIDispatchDelegate func) {
		callResult = CallResult<T>.Create(func);
	}

	public static MegaSteamCallResult<T> Create(CallResult<T>.APIDispatchDelegate func) {
		return new MegaSteamCallResult<T>(func);
	}

	public void Set(SteamAPICall_t hAPICall, CallResult<T>.APIDispatchDelegate func = null) {
		callResult.Set(hAPICall, func);
	}
}
