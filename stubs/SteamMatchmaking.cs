// Stand-in for Steamworks' SteamMatchmaking lobbies as src/ calls them: lobbies with their data,
// members and chat, kept in this process as Steam's servers would keep them, for the signed-in user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks {

    public enum ELobbyType {
        k_ELobbyTypePrivate,
        /// <summary>
        /// Invisible has the value 1 in this stub, unlike Steamworks, where FriendsOnly and Public
        /// come between Private and Invisible, which is 3.
        /// </summary>
        k_ELobbyTypeInvisible,
    }

    public enum EChatRoomEnterResponse {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist,
        k_EChatRoomEnterResponseNotAllowed,
        k_EChatRoomEnterResponseFull,
    }

    public enum EChatEntryType {
        k_EChatEntryTypeChatMsg = 1,
    }

    public struct LobbyCreated_t {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyDataUpdate_t {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
    }

    public struct LobbyChatUpdate_t {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUserChanged;
    }

    public struct LobbyChatMsg_t {
        public ulong m_ulSteamIDLobby;
        public uint m_iChatID;
    }

    public struct GameLobbyJoinRequested_t {
        public CSteamID m_steamIDLobby;
    }

    public static class SteamMatchmaking {

        private class Lobby {
            public ELobbyType type;
            public int maxMembers;
            public bool joinable = true;
            public CSteamID owner;
            public readonly List<CSteamID> members = new List<CSteamID>();
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public readonly Dictionary<CSteamID, Dictionary<string, string>> memberData = new Dictionary<CSteamID, Dictionary<string, string>>();
            public readonly List<KeyValuePair<CSteamID, byte[]>> chat = new List<KeyValuePair<CSteamID, byte[]>>();
        }

        // Lobby ids are chat ids of the public universe.
        private const ulong LobbyIDBase = 0x0186000000000000;

        // A lobby stays after its last member leaves; the next to join owns it.
        private static readonly Dictionary<CSteamID, Lobby> lobbies = new Dictionary<CSteamID, Lobby>();

        private static bool IsMember(CSteamID steamIDLobby, out Lobby lobby) {
            return lobbies.TryGetValue(steamIDLobby, out lobby) && lobby.members.Contains(SteamAPI.User);
        }

        private static bool IsOwner(CSteamID steamIDLobby, out Lobby lobby) {
            return lobbies.TryGetValue(steamIDLobby, out lobby) && lobby.owner == SteamAPI.User;
        }

        private static string Get(Dictionary<string, string> data, string key) {
            return data != null && data.TryGetValue(key, out string value) ? value : "";
        }

        /// <summary>
        /// Only LobbyCreated_t answers here; Steam also sends the creator a LobbyEnter_t for
        /// entering the new lobby, which this stub never raises on creation.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) {
            CSteamID steamIDLobby = new CSteamID(LobbyIDBase + (ulong)lobbies.Count + 1);
            Lobby lobby = new Lobby { type = eLobbyType, maxMembers = cMaxMembers, owner = SteamAPI.User };
            lobby.members.Add(SteamAPI.User);
            lobbies.Add(steamIDLobby, lobby);
            return SteamAPI.Call(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = steamIDLobby.m_SteamID });
        }

        /// <summary>
        /// Answers LobbyEnter_t both to the call and as a broadcast.
        /// </summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) {
            EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if(!lobbies.TryGetValue(steamIDLobby, out Lobby lobby)) {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            } else if(!lobby.members.Contains(SteamAPI.User)) {
                if(!lobby.joinable) {
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
                } else if(lobby.members.Count >= lobby.maxMembers) {
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                } else {
                    lobby.members.Add(SteamAPI.User);
                    if(lobby.owner == default) {
                        lobby.owner = SteamAPI.User;
                    }
                }
            }
            LobbyEnter_t answer = new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response };
            SteamAPICall_t call = SteamAPI.Call(answer);
            SteamAPI.RaiseCallback(answer);
            return call;
        }

        /// <summary>
        /// A lobby whose last member leaves stays in the table and can be joined again, unlike
        /// Steam, which deletes an empty lobby.
        /// </summary>
        public static void LeaveLobby(CSteamID steamIDLobby) {
            if(IsMember(steamIDLobby, out Lobby lobby)) {
                lobby.members.Remove(SteamAPI.User);
                lobby.memberData.Remove(SteamAPI.User);
                if(lobby.owner == SteamAPI.User) {
                    lobby.owner = lobby.members.FirstOrDefault();
                }
            }
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) {
            return Get(lobbies.TryGetValue(steamIDLobby, out Lobby lobby) ? lobby.data : null, pchKey);
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) {
            if(!IsOwner(steamIDLobby, out Lobby lobby)) {
                return false;
            }
            lobby.data[pchKey] = pchValue;
            SteamAPI.RaiseCallback(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID });
            return true;
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey) {
            Dictionary<string, string> data = null;
            if(lobbies.TryGetValue(steamIDLobby, out Lobby lobby)) {
                lobby.memberData.TryGetValue(steamIDUser, out data);
            }
            return Get(data, pchKey);
        }

        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue) {
            if(IsMember(steamIDLobby, out Lobby lobby)) {
                if(!lobby.memberData.TryGetValue(SteamAPI.User, out Dictionary<string, string> data)) {
                    lobby.memberData.Add(SteamAPI.User, data = new Dictionary<string, string>());
                }
                data[pchKey] = pchValue;
                SteamAPI.RaiseCallback(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = SteamAPI.User.m_SteamID });
            }
        }

        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType) {
            if(!IsOwner(steamIDLobby, out Lobby lobby)) {
                return false;
            }
            lobby.type = eLobbyType;
            return true;
        }

        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable) {
            if(!IsOwner(steamIDLobby, out Lobby lobby)) {
                return false;
            }
            lobby.joinable = bLobbyJoinable;
            return true;
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) {
            return lobbies.TryGetValue(steamIDLobby, out Lobby lobby) ? lobby.owner : default;
        }

        public static bool SetLobbyOwner(CSteamID steamIDLobby, CSteamID steamIDNewOwner) {
            if(!IsOwner(steamIDLobby, out Lobby lobby) || !lobby.members.Contains(steamIDNewOwner)) {
                return false;
            }
            lobby.owner = steamIDNewOwner;
            return true;
        }

        /// <summary>
        /// This stub gives the count of any lobby, even to a user who is not in it, unlike Steam,
        /// which needs the current user to be in the lobby.
        /// </summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby) {
            return lobbies.TryGetValue(steamIDLobby, out Lobby lobby) ? lobby.members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) {
            return lobbies.TryGetValue(steamIDLobby, out Lobby lobby) && iMember >= 0 && iMember < lobby.members.Count ? lobby.members[iMember] : default;
        }

        /// <summary>
        /// This stub only checks that the user is a member and delivers no invite, unlike Steam,
        /// which sends the invitee a LobbyInvite_t.
        /// </summary>
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee) {
            return IsMember(steamIDLobby, out _);
        }

        /// <summary>
        /// Keeps the message and broadcasts it to every member, the sender too.
        /// </summary>
        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody) {
            if(!IsMember(steamIDLobby, out Lobby lobby)) {
                return false;
            }
            lobby.chat.Add(new KeyValuePair<CSteamID, byte[]>(SteamAPI.User, pvMsgBody.Take(cubMsgBody).ToArray()));
            SteamAPI.RaiseCallback(new LobbyChatMsg_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_iChatID = (uint)lobby.chat.Count - 1 });
            return true;
        }

        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType) {
            peChatEntryType = EChatEntryType.k_EChatEntryTypeChatMsg;
            if(!lobbies.TryGetValue(steamIDLobby, out Lobby lobby) || iChatID < 0 || iChatID >= lobby.chat.Count) {
                pSteamIDUser = default;
                return 0;
            }
            pSteamIDUser = lobby.chat[iChatID].Key;
            int length = Math.Min(cubData, lobby.chat[iChatID].Value.Length);
            Array.Copy(lobby.chat[iChatID].Value, pvData, length);
            return length;
        }
    }
}
