// Stand-in for Steamworks' SteamFriends as src/ calls it: rich presence kept per user, other users'
// data fetched by the next RunCallbacks, avatars drawn from each user's id, and an overlay that only
// writes to the console what it would show.
using System;
using System.Collections.Generic;

namespace Steamworks {

    public enum EActivateGameOverlayToWebPageMode {
        k_EActivateGameOverlayToWebPageMode_Default,
    }

    public static class SteamFriends {

        private static readonly Dictionary<CSteamID, Dictionary<string, string>> richPresence = new Dictionary<CSteamID, Dictionary<string, string>>();
        // Users whose data has been fetched.
        private static readonly HashSet<CSteamID> localUsers = new HashSet<CSteamID>();
        private static readonly Dictionary<CSteamID, int> mediumAvatars = new Dictionary<CSteamID, int>();

        public static bool SetRichPresence(string pchKey, string pchValue) {
            if(!richPresence.TryGetValue(SteamAPI.User, out Dictionary<string, string> keys)) {
                richPresence.Add(SteamAPI.User, keys = new Dictionary<string, string>());
            }
            keys[pchKey] = pchValue;
            return true;
        }

        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey) {
            return richPresence.TryGetValue(steamIDFriend, out Dictionary<string, string> keys) && keys.TryGetValue(pchKey, out string value) ? value : "";
        }

        public static void ClearRichPresence() {
            richPresence.Remove(SteamAPI.User);
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) {
            Console.WriteLine($"Steam overlay: invite friends to lobby {steamIDLobby.m_SteamID}");
        }

        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode) {
            Console.WriteLine($"Steam overlay: open {pchURL}");
        }

        /// <summary>
        /// False when the user's data is local already; else it is fetched by the next RunCallbacks.
        /// </summary>
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) {
            if(steamIDUser == SteamAPI.User || localUsers.Contains(steamIDUser)) {
                return false;
            }
            SteamAPI.Post(() => localUsers.Add(steamIDUser));
            return true;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) {
            if(!mediumAvatars.TryGetValue(steamIDFriend, out int image)) {
                mediumAvatars.Add(steamIDFriend, image = SteamUtils.AddImage(64, 64, DrawAvatar(steamIDFriend)));
            }
            return image;
        }

        // An 8x8 grid of cells, each in the user's colour or white by one bit of the mixed id, so
        // two users never share an avatar.
        private static byte[] DrawAvatar(CSteamID steamID) {
            ulong bits = steamID.m_SteamID * 0x9E3779B97F4A7C15;
            byte[] rgba = new byte[64 * 64 * 4];
            for(int y = 0; y < 64; y++) {
                for(int x = 0; x < 64; x++) {
                    bool filled = ((bits >> (y / 8 * 8 + x / 8)) & 1) == 1;
                    int pixel = (y * 64 + x) * 4;
                    rgba[pixel] = filled ? (byte)bits : (byte)255;
                    rgba[pixel + 1] = filled ? (byte)(bits >> 16) : (byte)255;
                    rgba[pixel + 2] = filled ? (byte)(bits >> 32) : (byte)255;
                    rgba[pixel + 3] = 255;
                }
            }
            return rgba;
        }
    }
}
