/*
 * Tests MegaSteamLobby's two slots, a party lobby and a room lobby, each filled by the lobby whose
 * "Type" names it. LobbyStart runs once for the class as an xUnit fixture and records what a first
 * and a repeated Initialize produced. Each LobbyTests instance then makes sure a room exists,
 * because a test can end with none. One test runs the built program in separate dotnet processes
 * to check joining through the +connect_lobby argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Steamworks;
using Xunit;

/// <summary>
/// Starts the lobby once for the process, as the game does, twice over, and keeps what it showed.
/// </summary>
public class LobbyStart {
    public readonly List<string> Joined = new List<string>();
    public readonly CSteamID Party;
    public readonly CSteamID PartyAfterSecondStart;
    public readonly string PartyType;
    public readonly string Group;
    public readonly string GroupSize;

    /// <summary>
    /// Runs once, before the first LobbyTests test, and its results are shared by every test there.
    /// </summary>
    public LobbyStart() {
        Game.Start();
        Action partyJoined = () => Joined.Add("party");
        MegaSteamLobby.OnSteamPartyJoined += partyJoined;
        MegaSteamLobby.Initialize();
        Game.Frames();
        Party = MegaSteamLobby.PartyLobbyID;
        PartyType = MegaSteamLobby.GetPartyData("Type");
        Group = MegaSteamRichPresence.GetFriendRichPresence(MegaSteamAuth.MySteamID, "steam_player_group");
        GroupSize = MegaSteamRichPresence.GetFriendRichPresence(MegaSteamAuth.MySteamID, "steam_player_group_size");
        // The second Initialize runs with the listener still attached, so a second "party" entry
        // would show that it joined again.
        MegaSteamLobby.Initialize();
        Game.Frames();
        PartyAfterSecondStart = MegaSteamLobby.PartyLobbyID;
        // Unsubscribed so that party joins in later tests are not recorded.
        MegaSteamLobby.OnSteamPartyJoined -= partyJoined;
    }
}

public class LobbyTests : IClassFixture<LobbyStart> {

    private readonly LobbyStart start;
    private readonly CSteamID me;
    /// <summary>
    /// A fixed id outside the lobbies, used as an invite target, as a non-member and as the changed
    /// user.
    /// </summary>
    private readonly CSteamID friend = new CSteamID(76561197960265999);

    public LobbyTests(LobbyStart start) {
        this.start = start;
        me = MegaSteamAuth.MySteamID;
        // A room can be missing when another test ran first, since the lobby test below ends
        // outside any room.
        if(MegaSteamLobby.RoomLobbyID == default) {
            MegaSteamLobby.Create();
        }
        Game.Frames();
    }

    /// <summary>
    /// Runs the program's own assembly with dotnet in a child process and returns its standard
    /// output. The new process starts with fresh static state.
    /// </summary>
    private static string RunExample(params string[] args) {
        ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        info.ArgumentList.Add(typeof(Program).Assembly.Location);
        args.ToList().ForEach(info.ArgumentList.Add);
        using Process example = Process.Start(info);
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        return output;
    }

    [Fact]
    public void InitializeStartsInAPrivatePartyOnce() {
        Assert.NotEqual(default, start.Party);
        Assert.Equal(new[] { "party" }, start.Joined);
        Assert.Equal("Party", start.PartyType);
        Assert.Equal(start.Party.m_SteamID.ToString(), start.Group);
        Assert.Equal("1", start.GroupSize);
        Assert.Equal(start.Party, start.PartyAfterSecondStart);
    }

    [Fact]
    public void StartedWithConnectLobbyItJoinsThatLobby() {
        string output = RunExample();
        // The id after the 18-character "open party lobby: " prefix is the one the second run is
        // asked to join.
        string openParty = output.Split('\n').First(line => line.StartsWith("open party lobby: ")).Substring(18).Trim();
        Assert.DoesNotContain($"party: {openParty} ", output);
        Assert.Contains($"party: {openParty} (Party, 1 member)", RunExample("+connect_lobby", openParty));
        // An argument that is not a lobby id is ignored, so that lobby is not joined.
        Assert.DoesNotContain($"party: {openParty} ", RunExample("+connect_lobby", "not-an-id"));
    }

    [Fact]
    public void EnteredLobbiesFillTheSlotTheirTypeNames() {
        List<string> joined = new List<string>();
        Action roomJoined = () => joined.Add("room");
        MegaSteamLobby.OnSteamRoomJoined += roomJoined;
        // Leaving first frees the room slot, so the new lobby from Create takes it and raises
        // OnSteamRoomJoined once.
        MegaSteamLobby.LeaveRoom();
        MegaSteamLobby.Create();
        Game.Frames();
        MegaSteamLobby.OnSteamRoomJoined -= roomJoined;
        CSteamID room = MegaSteamLobby.RoomLobbyID;
        Assert.NotEqual(default, room);
        Assert.Equal("Room", MegaSteamLobby.GetRoomData("Type"));
        Assert.Equal(new[] { "room" }, joined);

        // A lobby with no "Type" fills no slot.
        CSteamID untyped = default;
        CallResult<LobbyCreated_t> created = CallResult<LobbyCreated_t>.Create((lobby, failed) => untyped = new CSteamID(lobby.m_ulSteamIDLobby));
        created.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, 2));
        Game.Frames();
        MegaSteamLobby.Join(untyped);
        Game.Frames();
        Assert.Equal(room, MegaSteamLobby.RoomLobbyID);

        MegaSteamLobby.LeaveRoom();
        Game.Frames();
        Assert.Equal(default, MegaSteamLobby.RoomLobbyID);
        // Rejoining the room after leaving fills the slot again, because the room still carries
        // its "Room" type.
        MegaSteamLobby.Join(room);
        Game.Frames();
        Assert.Equal(room, MegaSteamLobby.RoomLobbyID);

        CSteamID party = MegaSteamLobby.PartyLobbyID;
        // Leaving the party makes a new one in its place, with a different id and the "Party"
        // type.
        MegaSteamLobby.LeaveParty();
        Game.Frames();
        CSteamID newParty = MegaSteamLobby.PartyLobbyID;
        Assert.NotEqual(party, newParty);
        Assert.Equal("Party", MegaSteamLobby.GetPartyData("Type"));

        // A friend's join request for the old party leaves the new one.
        SteamAPI.RaiseCallback(new GameLobbyJoinRequested_t { m_steamIDLobby = party });
        Game.Frames();
        Assert.Equal(party, MegaSteamLobby.PartyLobbyID);
        Assert.Equal(0, SteamMatchmaking.GetNumLobbyMembers(newParty));

        // A lobby that is not joinable is not entered.
        Assert.True(MegaSteamLobby.SetRoomJoinable(false));
        MegaSteamLobby.LeaveRoom();
        MegaSteamLobby.Join(room);
        Game.Frames();
        Assert.Equal(default, MegaSteamLobby.RoomLobbyID);
    }

    [Fact]
    public void PartyAndRoomReadBackWhatWasSet() {
        Assert.True(MegaSteamLobby.SetPartyData("map", "forest"));
        Assert.Equal("forest", MegaSteamLobby.GetPartyData("map"));
        Assert.True(MegaSteamLobby.SetRoomData("mode", "duel"));
        Assert.Equal("duel", MegaSteamLobby.GetRoomData("mode"));
        MegaSteamLobby.SetPartyMemberData("ready", "yes");
        Assert.Equal("yes", MegaSteamLobby.GetPartyMemberData(me, "ready"));
        // Member data can be read by id or by member index. With one member, index 0 is the
        // current user.
        Assert.Equal("yes", MegaSteamLobby.GetPartyMemberData(0, "ready"));
        MegaSteamLobby.SetRoomMemberData("team", "red");
        Assert.Equal("red", MegaSteamLobby.GetRoomMemberData(me, "team"));
        Assert.Equal("red", MegaSteamLobby.GetRoomMemberData(0, "team"));

        Assert.True(MegaSteamLobby.SetPartyOwner(me));
        Assert.True(MegaSteamLobby.SetRoomOwner(me));
        Assert.Equal(me, MegaSteamLobby.GetPartyOwner());
        Assert.Equal(me, MegaSteamLobby.GetRoomOwner());
        Assert.Equal(1, MegaSteamLobby.GetPartyMemberCount());
        Assert.Equal(1, MegaSteamLobby.GetRoomMemberCount());
        Assert.Equal(me, MegaSteamLobby.GetPartyMemberByIndex(0));
        Assert.Equal(me, MegaSteamLobby.GetRoomMemberByIndex(0));
        Assert.Equal(0, MegaSteamLobby.GetPartyMemberIndex(me));
        Assert.Equal(0, MegaSteamLobby.GetRoomMemberIndex(me));
        // The friend is not a member, so looking up its index throws.
        Assert.Throws<InvalidOperationException>(() => MegaSteamLobby.GetPartyMemberIndex(friend));

        Assert.True(MegaSteamLobby.SetPartyJoinable(true));
        MegaSteamLobby.SetPartyType(ELobbyType.k_ELobbyTypePrivate);
        Assert.True(MegaSteamLobby.InviteUserToParty(friend));
        Assert.True(MegaSteamLobby.InviteUserToRoom(friend));
        // The overlay call writes a console line naming the lobby it invites to.
        Assert.Contains($"lobby {MegaSteamLobby.PartyLobbyID.m_SteamID}", Game.ReadConsole(MegaSteamLobby.ActivateInviteToPartyOverlay));
        Assert.Contains($"lobby {MegaSteamLobby.RoomLobbyID.m_SteamID}", Game.ReadConsole(MegaSteamLobby.ActivateInviteToRoomOverlay));
    }

    [Fact]
    public void MessagesAndChangesReachTheListeners() {
        List<string> heard = new List<string>();
        // The sender arrives as a raw id and the message as bytes, decoded here as UTF-8.
        Action<ulong, IEnumerable<byte>> chat = (sender, message) => heard.Add($"{sender}: {Encoding.UTF8.GetString(message.ToArray())}");
        Action<CSteamID> partyChanged = user => heard.Add($"party {user.m_SteamID}, size {MegaSteamRichPresence.GetFriendRichPresence(me, "steam_player_group_size")}");
        Action<CSteamID> roomChanged = user => heard.Add($"room {user.m_SteamID}");
        MegaSteamLobby.OnChatMsg += chat;
        MegaSteamLobby.OnPartyChanged += partyChanged;
        MegaSteamLobby.OnRoomChanged += roomChanged;

        Assert.True(MegaSteamLobby.SendPartyMessage(Encoding.UTF8.GetBytes("hi party")));
        Assert.True(MegaSteamLobby.SendRoomMessage(Encoding.UTF8.GetBytes("hi room")));
        MegaSteamLobby.SetPartyData("map", "cave");
        MegaSteamLobby.SetRoomMemberData("team", "blue");
        // A member entering the party refreshes its presence before the listeners run.
        MegaSteamRichPresence.ClearRichPresence();
        SteamAPI.RaiseCallback(new LobbyChatUpdate_t { m_ulSteamIDLobby = MegaSteamLobby.PartyLobbyID.m_SteamID, m_ulSteamIDUserChanged = friend.m_SteamID });
        Game.Frames();

        MegaSteamLobby.OnChatMsg -= chat;
        MegaSteamLobby.OnPartyChanged -= partyChanged;
        MegaSteamLobby.OnRoomChanged -= roomChanged;
        // The expected order follows the calls above: the two chats, then the party data change,
        // then the room member data change, then the friend's entry. The party data change reports
        // the lobby's id and the room change the user's id. The party listener runs during the
        // frames after presence was cleared, so its size reads empty. The friend's entry sees the
        // size refreshed to 1.
        Assert.Equal(new[] {
            $"{me.m_SteamID}: hi party",
            $"{me.m_SteamID}: hi room",
            $"party {MegaSteamLobby.PartyLobbyID.m_SteamID}, size ",
            $"room {me.m_SteamID}",
            $"party {friend.m_SteamID}, size 1",
        }, heard);
    }
}
