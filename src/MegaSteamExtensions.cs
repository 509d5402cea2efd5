/*
 * Validity tests for Steam call handles and auth ticket handles, each a comparison with the
 * library's Invalid value for that handle type.
 */
using Steamworks;

public static class MegaSteamExtensions {
    public static bool IsValid(this SteamAPICall_t steamAPICall_T) {
        return !steamAPICall_T.Equals(SteamAPICall_t.Invalid);
    }
    public static bool IsInvalid(this SteamAPICall_t steamAPICall_T) {
        return steamAPICall_T.Equals(SteamAPICall_t.Invalid);
    }

    public static bool IsValid(this HAuthTicket hAuthTicket) {
        return !hAuthTicket.Equals(HAuthTicket.Invalid);
    }
    public static bool IsInvalid(this HAuthTicket hAuthTicket) {
        return hAuthTicket.Equals(HAuthTicket.Invalid);
    }
}
