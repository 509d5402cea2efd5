/*
 * Checks the user helpers against the Steam calls: auth tickets and their cancellation, avatar
 * loading into a Unity sprite, the game language, the overlay browser and rich presence keys.
 * Other users' avatars are fetched asynchronously, so GetMediumAvatar answers null until frames
 * are pumped.
 */
using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class UserTests {

    private readonly CSteamID me;

    public UserTests() {
        Game.Start();
        me = MegaSteamAuth.MySteamID;
    }

    [Fact]
    public void TicketsComeBackAndAreCancelledOnce() {
        Assert.Equal(SteamUser.GetSteamID(), me);
        HAuthTicket first = MegaSteamAuth.GetAuthSessionTicket(out byte[] ticket, out uint length);
        Assert.True(first.IsValid());
        Assert.Equal(first, MegaSteamAuth.AuthSessionTicketHandle);
        // The ticket's first eight bytes, read as a UInt64, hold the user's Steam id, and the
        // reported length fits within the buffer.
        Assert.Equal(me.m_SteamID, BitConverter.ToUInt64(ticket, 0));
        Assert.InRange(length, 1u, (uint)ticket.Length);
        HAuthTicket second = MegaSteamAuth.GetAuthSessionTicket(out _, out _);
        Assert.NotEqual(first, second);

        // Cancelling clears the stored handle, and a second cancel with nothing held is allowed.
        MegaSteamAuth.CancelAuthTicket();
        Assert.True(MegaSteamAuth.AuthSessionTicketHandle.IsInvalid());
        MegaSteamAuth.CancelAuthTicket();
        Assert.True(MegaSteamAuth.AuthSessionTicketHandle.IsInvalid());
    }

    [Fact]
    public void AvatarIsNullWhileFetchedThenASpriteOfThatUser() {
        CSteamID friend = new CSteamID(76561197960265801);
        Assert.Null(MegaSteamHelper.GetMediumAvatar(friend));
        Game.Frames();
        Sprite sprite = MegaSteamHelper.GetMediumAvatar(friend);

        Assert.Equal(64, sprite.texture.width);
        Assert.Equal(64, sprite.texture.height);
        Assert.Equal(TextureFormat.RGBA32, sprite.texture.format);
        // A 64 by 64 RGBA image takes 64 * 64 * 4 = 16384 bytes, 256 per row. The texture holds
        // Steam's rows in reverse, so its first 256 bytes are Steam's bytes 16128 to 16383, which
        // make up row 63.
        byte[] pixels = new byte[64 * 64 * 4];
        Assert.True(SteamUtils.GetImageRGBA(SteamFriends.GetMediumFriendAvatar(friend), pixels, pixels.Length));
        // Steam's rows run top down and a texture's bottom up.
        Assert.Equal(Enumerable.Range(0, 64).Reverse().SelectMany(row => pixels.Skip(row * 64 * 4).Take(64 * 4)), sprite.texture.GetRawTextureData());
        // The signed-in user's data is local, so that avatar comes at once.
        Assert.NotEqual(pixels, MegaSteamHelper.GetMediumAvatar(me).texture.GetRawTextureData());
    }

    [Fact]
    public void LanguageIsTheClientSetting() {
        Environment.SetEnvironmentVariable("STEAM_LANGUAGE", "german");
        try {
            Assert.Equal("german", MegaSteamHelper.GetCurrentGameLanguage());
        } finally {
            // Cleared in finally so the variable cannot leak into other tests, even when the
            // assertion fails.
            Environment.SetEnvironmentVariable("STEAM_LANGUAGE", null);
        }
    }

    [Fact]
    public void OpenBrowserAsksTheOverlayForTheUrl() {
        // Opening the browser logs a line containing the URL.
        Assert.Contains("https://example.com/news", Game.ReadConsole(() => MegaSteamHelper.OpenBrowser("https://example.com/news")));
    }

    [Fact]
    public void RichPresenceKeysReadBackUntilCleared() {
        MegaSteamRichPresence.SetDisplay("#InGame");
        MegaSteamRichPresence.SetStatus("Playing");
        MegaSteamRichPresence.SetGroupID(new CSteamID(99));
        MegaSteamRichPresence.SetGroupSize(3);
        string[] keys = { "steam_display", "status", "steam_player_group", "steam_player_group_size" };
        // Each setter writes its own key, and numbers read back as decimal strings.
        Assert.Equal(new[] { "#InGame", "Playing", "99", "3" }, keys.Select(key => MegaSteamRichPresence.GetFriendRichPresence(me, key)));

        MegaSteamRichPresence.ClearRichPresence();
        // After clearing, every key reads as an empty string rather than null.
        Assert.All(keys, key => Assert.Equal("", MegaSteamRichPresence.GetFriendRichPresence(me, key)));
    }
}
