// Plays the game's part, as a Unity game's start-up script would: starts Steam, pumps its callbacks
// once a frame and calls each job of the helpers, printing what comes back.
using System;
using System.Linq;
using System.Text;
using Steamworks;

public static class Program {

    // Runs frames until done, or 100 frames, as a game pumps Steam once a frame.
    private static void RunFrames(Func<bool> done) {
        for(int frame = 0; frame < 100 && !done(); frame++) {
            SteamAPI.RunCallbacks();
        }
    }

    public static void Main() {
        SteamAPI.Init();
        CSteamID me = MegaSteamAuth.MySteamID;
        Console.WriteLine($"signed in as {me.m_SteamID}, language {MegaSteamHelper.GetCurrentGameLanguage()}");

        // A party lobby left open earlier, which "+connect_lobby <id>" can name.
        CSteamID openParty = default;
        CallResult<LobbyCreated_t> openPartyCreated = CallResult<LobbyCreated_t>.Create((created, failed) => {
            openParty = new CSteamID(created.m_ulSteamIDLobby);
            SteamMatchmaking.SetLobbyData(openParty, "Type", "Party");
            SteamMatchmaking.LeaveLobby(openParty);
        });
        openPartyCreated.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, 2));
        RunFrames(() => openParty != default);
        Console.WriteLine($"open party lobby: {openParty.m_SteamID}");

        // Party and room, chat and rich presence.
        MegaSteamLobby.OnSteamPartyJoined += () => Console.WriteLine("party joined");
        MegaSteamLobby.OnSteamRoomJoined += () => Console.WriteLine("room joined");
        MegaSteamLobby.OnChatMsg += (sender, message) => Console.WriteLine($"chat from {sender}: {Encoding.UTF8.GetString(message.ToArray())}");
        MegaSteamLobby.Initialize();
        RunFrames(() => MegaSteamLobby.PartyLobbyID != default);
        MegaSteamLobby.Create();
        RunFrames(() => MegaSteamLobby.RoomLobbyID != default);
        Console.WriteLine($"party: {MegaSteamLobby.PartyLobbyID.m_SteamID} ({MegaSteamLobby.GetPartyData("Type")}, {MegaSteamLobby.GetPartyMemberCount()} member)");
        Console.WriteLine($"room: {MegaSteamLobby.RoomLobbyID.m_SteamID} ({MegaSteamLobby.GetRoomData("Type")})");
        MegaSteamRichPresence.SetStatus("In the example");
        Console.WriteLine($"presence: group {MegaSteamRichPresence.GetFriendRichPresence(me, "steam_player_group")} of {MegaSteamRichPresence.GetFriendRichPresence(me, "steam_player_group_size")}, status {MegaSteamRichPresence.GetFriendRichPresence(me, "status")}");
        MegaSteamLobby.SendPartyMessage(Encoding.UTF8.GetBytes("hello party"));
        SteamAPI.RunCallbacks();

        // Stats and an achievement with progress.
        MegaSteamStatManager.RequestCurrentStats();
        MegaSteamAchievementManager.Add("ACH_TEN", "stat_ten", 0, 10);
        MegaSteamAchievementManager.Increment("ACH_TEN", 6);
        MegaSteamAchievementManager.Increment("ACH_TEN", 6, true);
        MegaSteamAchievement achievement = MegaSteamAchievementManager.Get("ACH_TEN");
        Console.WriteLine($"ACH_TEN: stat {achievement.Stat.IntValue}, earned {achievement.Earned}");

        // A leaderboard; the helpers log what each upload did.
        MegaSteamLeaderboard leaderboard = new MegaSteamLeaderboard("Best Times");
        RunFrames(() => leaderboard.Found);
        leaderboard.UploadScore(50);
        SteamAPI.RunCallbacks();
        leaderboard.UploadScore(80);
        SteamAPI.RunCallbacks();

        // A cloud file saved and loaded back asynchronously.
        byte[] loaded = null;
        MegaSteamCloud.SaveFileAsync("save.txt", Encoding.UTF8.GetBytes("level 3"), 7, saved => Console.WriteLine($"save.txt saved: {saved}"));
        MegaSteamCloud.LoadFileAsync("save.txt", bytes => loaded = bytes);
        RunFrames(() => loaded != null);
        Console.WriteLine($"save.txt loaded: {Encoding.UTF8.GetString(loaded)}");

        // An auth ticket, an avatar, and a web page in the overlay.
        HAuthTicket ticket = MegaSteamAuth.GetAuthSessionTicket(out byte[] _, out uint ticketLength);
        MegaSteamAuth.CancelAuthTicket();
        Console.WriteLine($"auth ticket {ticket.m_HAuthTicket}: {ticketLength} bytes, cancelled");
        UnityEngine.Sprite avatar = MegaSteamHelper.GetMediumAvatar(me);
        Console.WriteLine($"avatar sprite: {avatar.texture.width}x{avatar.texture.height}");
        MegaSteamHelper.OpenBrowser("https://example.com/news");
    }
}
