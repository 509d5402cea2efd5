/*
 * Keeps a party lobby and a room lobby on Steam matchmaking, each marked by a "Type" lobby data
 * value, and offers data, membership, owner, invite and chat wrappers that act on whichever lobby
 * ID is current. Initialize registers the Steam callbacks and call results, then joins a lobby
 * named on the command line or creates a new one. Creation and entry results both lead to code
 * that sorts a lobby into the party or room slot and raises the joined events. Later data,
 * membership and chat callbacks are routed to the party or room events by comparing lobby IDs.
 * Party membership changes are mirrored into rich presence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;

public static class MegaSteamLobby
{
    /// <summary>
    /// Holds the default ID until a party lobby is entered or created, and LeaveParty sets it back
    /// to default.
    /// </summary>
    public static CSteamID PartyLobbyID { get; private set; }
    /// <summary>
    /// Holds the default ID until a room lobby is entered or created, and LeaveRoom sets it back to
    /// default.
    /// </summary>
    public static CSteamID RoomLobbyID { get; private set; }

    /// <summary>
    /// Triggered when a member enters or leaves, or when party data changes
    /// </summary>
    public static event Action<CSteamID> OnPartyChanged;
    /// <summary>
    /// Triggered when a member enters or leaves, or when room data changes
    /// </summary>
    public static event Action<CSteamID> OnRoomChanged;
    /// <summary>
    /// Triggered when We've joined a party
    /// </summary>
    public static event Action OnSteamPartyJoined;
    /// <summary>
    /// Triggered when We've joined a room
    /// </summary>
    public static event Action OnSteamRoomJoined;
    /// <summary>
    /// Triggered when someone sends a message
    /// </summary>
    public static event Action<ulong, IEnumerable<byte>> OnChatMsg;

    public static bool Initialized { get; private set; }
    public static void Initialize()
    {
        // Repeat calls do nothing, so the handlers are not registered twice and no second join or
        // create request is sent.
        if (Initialized) return;

        // The handlers are registered before AutoJoinOrCreate, so the join or create request it
        // sends already has handlers waiting for its result.
        MegaSteamCallManager.SetCallback<LobbyDataUpdate_t>(OnLobbyDataUpdateCB);
        MegaSteamCallManager.SetCallback<LobbyEnter_t>(OnLobbyEnterCB);
        MegaSteamCallManager.SetCallback<LobbyChatUpdate_t>(OnLobbyChatUpdateCB);
        MegaSteamCallManager.SetCallback<LobbyChatMsg_t>(OnLobbyChatMsgCB);
        MegaSteamCallManager.SetCallback<GameLobbyJoinRequested_t>(OnLobbyJoinRequestedCB);
        MegaSteamCallManager.SetCallResult<LobbyEnter_t>(OnLobbyEnterCR);
        MegaSteamCallManager.SetCallResult<LobbyCreated_t>(OnLobbyCreatedCR);
        AutoJoinOrCreate();

        Initialized = true;
    }
    /// <summary>
    /// Scans the process arguments for one that contains "connect_lobby" and reads the next
    /// argument as a lobby ID. For example, "+connect_lobby" followed by "4242" joins lobby 4242.
    /// If no such pair parses, a new lobby is created.
    /// </summary>
    private static void AutoJoinOrCreate()
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        for (int i = 0; i < commandLineArgs.Length; i++)
        {
            if (commandLineArgs[i].Contains("connect_lobby"))
            {
                if (ulong.TryParse(commandLineArgs[++i], out ulong uLobbyID))
                {
                    Join(new CSteamID(uLobbyID));
                    return;
                }
                else
                {
                    // When the value is not a number, stepping back means the loop's increment
                    // lands on that value again, so it is scanned like any other argument.
                    i--;
                }
            }
        }

        // This is reached only when no argument gave a lobby ID that parses.
        Create();
    }
    private static void OnLobbyJoinRequestedCB(GameLobbyJoinRequested_t param)
    {
        Join(param.m_steamIDLobby);
    }
    /// <summary>
    /// Updates for lobbies that are neither the current party nor the current room are ignored.
    /// </summary>
    private static void OnLobbyDataUpdateCB(LobbyDataUpdate_t param)
    {
        if (param.m_ulSteamIDLobby == PartyLobbyID.m_SteamID)
        {
            OnPartyChanged?.Invoke((CSteamID)param.m_ulSteamIDMember);
        }
        else if (param.m_ulSteamIDLobby == RoomLobbyID.m_SteamID)
        {
            OnRoomChanged?.Invoke((CSteamID)param.m_ulSteamIDMember);
        }
    }
    /// <summary>
    /// This runs when members enter or leave. For the party, the rich presence group size is
    /// refreshed before listeners are told.
    /// </summary>
    private static void OnLobbyChatUpdateCB(LobbyChatUpdate_t param)
    {
        if (param.m_ulSteamIDLobby == PartyLobbyID.m_SteamID)
        {
            UpdatePartyRichPresence();
            OnPartyChanged?.Invoke((CSteamID)param.m_ulSteamIDUserChanged);
        }
        else if (param.m_ulSteamIDLobby == RoomLobbyID.m_SteamID)
        {
            OnRoomChanged?.Invoke((CSteamID)param.m_ulSteamIDUserChanged);
        }
    }
    private static void OnLobbyChatMsgCB(LobbyChatMsg_t param)
    {
        // Each message is read into a new 4000-byte buffer, and Take(bytesRead) trims the payload
        // to the bytes actually copied. The chat entry type is discarded.
        byte[] bytes = new byte[4000];
        int bytesRead = SteamMatchmaking.GetLobbyChatEntry(new CSteamID(param.m_ulSteamIDLobby), (int)param.m_iChatID, out CSteamID sender, bytes, bytes.Length, out _);
        OnChatMsg?.Invoke(sender.m_SteamID, bytes.Take(bytesRead));
    }
    private static void OnLobbyEnterCB(LobbyEnter_t param)
    {
        // Only successful entries are passed on, and failed ones are dropped without any event.
        if (param.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            OnLobbyEnter((CSteamID)param.m_ulSteamIDLobby);
        }
    }
    private static void OnLobbyEnterCR(LobbyEnter_t param, bool bIOFailure)
    {
        // Unlike the callback, this path also drops entries whose I/O failed.
        if (!bIOFailure && param.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            OnLobbyEnter((CSteamID)param.m_ulSteamIDLobby);
        }
    }
    /// <summary>
    /// Sorts an entered lobby by its "Type" data. "Party" or "Room" replaces the matching slot, and
    /// any other value is ignored.
    /// </summary>
    private static void OnLobbyEnter(CSteamID cSteamID)
    {
        string lobbyType = SteamMatchmaking.GetLobbyData(cSteamID, "Type");
        if (lobbyType == "Party")
        {
            // The LobbyEnter_t callback and the call result can both lead here for the same lobby.
            // This check stops the repeat from leaving the lobby just entered, while a different
            // previous party is still left.
            if (PartyLobbyID != default && PartyLobbyID != cSteamID)
            {
                SteamMatchmaking.LeaveLobby(PartyLobbyID);
            }
            PartyLobbyID = cSteamID;
            UpdatePartyRichPresence();
            OnSteamPartyJoined?.Invoke();
        }
        else if (lobbyType == "Room")
        {
            // This follows the same rule as the party branch: an older room is left, but the room
            // just entered is not.
            if (RoomLobbyID != default && RoomLobbyID != cSteamID)
            {
                SteamMatchmaking.LeaveLobby(RoomLobbyID);
            }
            RoomLobbyID = cSteamID;
            OnSteamRoomJoined?.Invoke();
        }
    }
    /// <summary>
    /// Takes a newly created lobby into the party slot if that slot is empty or already holds this
    /// ID, and otherwise into the room slot. The lobby is tagged with "Type" so that OnLobbyEnter
    /// sorts it the same way for users who join it later.
    /// </summary>
    private static void OnLobbyCreatedCR(LobbyCreated_t param, bool bIOFailure)
    {
        if (!bIOFailure && param.m_eResult == EResult.k_EResultOK)
        {
            if (PartyLobbyID == default || PartyLobbyID.m_SteamID == param.m_ulSteamIDLobby)
            {
                PartyLobbyID = new CSteamID(param.m_ulSteamIDLobby);
                SetPartyData("Type", "Party");
                // The party is made private, while the room below is made invisible.
                SetPartyType(ELobbyType.k_ELobbyTypePrivate);
                UpdatePartyRichPresence();
                OnSteamPartyJoined?.Invoke();
            }
            else if (RoomLobbyID == default || RoomLobbyID.m_SteamID == param.m_ulSteamIDLobby)
            {
                RoomLobbyID = new CSteamID(param.m_ulSteamIDLobby);
                SetRoomData("Type", "Room");
                SteamMatchmaking.SetLobbyType(RoomLobbyID, ELobbyType.k_ELobbyTypeInvisible);
                OnSteamRoomJoined?.Invoke();
            }
        }
    }
    /// <summary>
    /// Publishes the party ID as the player group and the current member count as its size.
    /// </summary>
    private static void UpdatePartyRichPresence()
    {
        MegaSteamRichPresence.SetGroupID(PartyLobbyID);
        MegaSteamRichPresence.SetGroupSize(GetPartyMemberCount());
    }
    public static string GetPartyData(string key)
    {
        return SteamMatchmaking.GetLobbyData(PartyLobbyID, key);
    }
    public static string GetRoomData(string key)
    {
        return SteamMatchmaking.GetLobbyData(RoomLobbyID, key);
    }
    /// <summary>
    /// The data setters return Steam's success flag and always target the ID held in the slot,
    /// which is the default ID before any lobby exists.
    /// </summary>
    public static bool SetPartyData(string key, string value)
    {
        return SteamMatchmaking.SetLobbyData(PartyLobbyID, key, value);
    }
    public static bool SetRoomData(string key, string value)
    {
        return SteamMatchmaking.SetLobbyData(RoomLobbyID, key, value);
    }
    public static string GetPartyMemberData(CSteamID cSteamID, string key)
    {
        return SteamMatchmaking.GetLobbyMemberData(PartyLobbyID, cSteamID, key);
    }
    public static string GetRoomMemberData(CSteamID cSteamID, string key)
    {
        return SteamMatchmaking.GetLobbyMemberData(RoomLobbyID, cSteamID, key);
    }
    /// <summary>
    /// The index is resolved through GetPartyMemberByIndex, so valid values run from 0 to
    /// GetPartyMemberCount() minus one.
    /// </summary>
    public static string GetPartyMemberData(int index, string key)
    {
        return SteamMatchmaking.GetLobbyMemberData(PartyLobbyID, GetPartyMemberByIndex(index), key);
    }
    public static string GetRoomMemberData(int index, string key)
    {
        return SteamMatchmaking.GetLobbyMemberData(RoomLobbyID, GetRoomMemberByIndex(index), key);
    }
    /// <summary>
    /// Writes the local user's own member data in the party, and Steam's result is not returned.
    /// </summary>
    public static void SetPartyMemberData(string key, string value)
    {
        SteamMatchmaking.SetLobbyMemberData(PartyLobbyID, key, value);
    }
    public static void SetRoomMemberData(string key, string value)
    {
        SteamMatchmaking.SetLobbyMemberData(RoomLobbyID, key, value);
    }
    /// <summary>
    /// Requests a private lobby with room for two members. OnLobbyCreatedCR is the handler
    /// Initialize registers for this LobbyCreated_t result.
    /// </summary>
    public static void Create()
    {
        MegaSteamCallManager.SetCallResult<LobbyCreated_t>(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePrivate, 2), null);
    }
    public static void SetPartyType(ELobbyType eLobbyType)
    {
        SteamMatchmaking.SetLobbyType(PartyLobbyID, eLobbyType);
    }
    public static bool SetPartyJoinable(bool joinable)
    {
        return SteamMatchmaking.SetLobbyJoinable(PartyLobbyID, joinable);
    }
    public static bool SetRoomJoinable(bool joinable)
    {
        return SteamMatchmaking.SetLobbyJoinable(RoomLobbyID, joinable);
    }
    public static CSteamID GetPartyOwner()
    {
        return SteamMatchmaking.GetLobbyOwner(PartyLobbyID);
    }
    public static CSteamID GetRoomOwner()
    {
        return SteamMatchmaking.GetLobbyOwner(RoomLobbyID);
    }
    public static bool SetPartyOwner(CSteamID cSteamID)
    {
        return SteamMatchmaking.SetLobbyOwner(PartyLobbyID, cSteamID);
    }
    public static bool SetRoomOwner(CSteamID cSteamID)
    {
        return SteamMatchmaking.SetLobbyOwner(RoomLobbyID, cSteamID);
    }
    public static int GetPartyMemberCount()
    {
        return SteamMatchmaking.GetNumLobbyMembers(PartyLobbyID);
    }
    public static int GetRoomMemberCount()
    {
        return SteamMatchmaking.GetNumLobbyMembers(RoomLobbyID);
    }
    public static CSteamID GetPartyMemberByIndex(int index)
    {
        return SteamMatchmaking.GetLobbyMemberByIndex(PartyLobbyID, index);
    }
    public static CSteamID GetRoomMemberByIndex(int index)
    {
        return SteamMatchmaking.GetLobbyMemberByIndex(RoomLobbyID, index);
    }
    /// <summary>
    /// Scans member indexes in order. First throws InvalidOperationException when the ID is not a
    /// member, including when the lobby has no members.
    /// </summary>
    public static int GetPartyMemberIndex(CSteamID cSteamID)
    {
        return Enumerable.Range(0, GetPartyMemberCount()).First(i => GetPartyMemberByIndex(i) == cSteamID);
    }
    public static int GetRoomMemberIndex(CSteamID cSteamID)
    {
        return Enumerable.Range(0, GetRoomMemberCount()).First(i => GetRoomMemberByIndex(i) == cSteamID);
    }
    public static bool InviteUserToParty(CSteamID cSteamID)
    {
        return SteamMatchmaking.InviteUserToLobby(PartyLobbyID, cSteamID);
    }
    public static bool InviteUserToRoom(CSteamID cSteamID)
    {
        return SteamMatchmaking.InviteUserToLobby(RoomLobbyID, cSteamID);
    }
    public static void ActivateInviteToPartyOverlay()
    {
        SteamFriends.ActivateGameOverlayInviteDialog(PartyLobbyID);
    }
    public static void ActivateInviteToRoomOverlay()
    {
        SteamFriends.ActivateGameOverlayInviteDialog(RoomLobbyID);
    }
    /// <summary>
    /// Join does not leave anything itself. Leaving the old lobby of the same type happens in
    /// OnLobbyEnter once entry succeeds.
    /// </summary>
    public static void Join(CSteamID lobbyID)
    {
        MegaSteamCallManager.SetCallResult<LobbyEnter_t>(SteamMatchmaking.JoinLobby(lobbyID), null);
    }
    /// <summary>
    /// The ID is cleared before Create, so OnLobbyCreatedCR finds the party slot empty and takes
    /// the new lobby as the party.
    /// </summary>
    public static void LeaveParty()
    {
        SteamMatchmaking.LeaveLobby(PartyLobbyID);
        PartyLobbyID = default;
        Create();
    }
    /// <summary>
    /// Unlike LeaveParty, this does not create a replacement room.
    /// </summary>
    public static void LeaveRoom()
    {
        SteamMatchmaking.LeaveLobby(RoomLobbyID);
        RoomLobbyID = default;
    }
    /// <summary>
    /// Sends the whole array as one chat entry, which receivers get through OnChatMsg.
    /// </summary>
    public static bool SendPartyMessage(byte[] message)
    {
        return SteamMatchmaking.SendLobbyChatMsg(PartyLobbyID, message, message.Length);
    }
    public static bool SendRoomMessage(byte[] message)
    {
        return SteamMatchmaking.SendLobbyChatMsg(RoomLobbyID, message, message.Length);
    }
}
