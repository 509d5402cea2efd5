/*
 * Creates a Steamworks Callback for T at construction and keeps it referenced for as long as this
 * wrapper lives.
 */
using Steamworks;

public class MegaSteamCallback<T> {

    protected Callback<T> callback;

    public MegaSteamCallback(Callback<T>.DispatchDelegate func) {
        this.callback = Callback<T>.Create(func);
    }

    public static MegaSteamCallback<T> Create(Callback<T>.DispatchDelegate func) {
        return new MegaSteamCallback<T>(func);
    }
}
