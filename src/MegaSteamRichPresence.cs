/*
 * Sets the local user's Steam rich presence keys, including the display, group and "status" keys,
 * and reads a friend's values by key.
 */
using Steamworks;

public static class MegaSteamRichPresence
{
    public static void Set(string key, string value)
    {
        SteamFriends.SetRichPresence(key, value);
    }
    public static void SetDisplay(string display)
    {
        Set("steam_display", display);
    }
    public static void SetGroupID(CSteamID cSteamID)
    {
        // The group ID is written as its decimal 64-bit number, so ID 42 becomes "42".
        Set("steam_player_group", cSteamID.m_SteamID.ToString());
    }
    public static void SetGroupSize(int size)
    {
        Set("steam_player_group_size", size.ToString());
    }
    public static void SetStatus(string status)
    {
        Set("status", status);
    }
    public static string GetFriendRichPresence(CSteamID steamID, string key)
    {
        return SteamFriends.GetFriendRichPresence(steamID, key);
    }
    public static void ClearRichPresence()
    {
        SteamFriends.ClearRichPresence();
    }
}
