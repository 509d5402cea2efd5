// Stand-in for Steamworks' SteamUserStats as src/ calls it: the signed-in user's stats,
// achievements and leaderboard entries, kept in this process as Steam's servers would keep them.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks {

    public enum ELeaderboardUploadScoreMethod {
        k_ELeaderboardUploadScoreMethodKeepBest,
        k_ELeaderboardUploadScoreMethodForceUpdate,
    }

    public struct LeaderboardFindResult_t {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t {
        public byte m_bSuccess;
        public int m_nScore;
        public byte m_bScoreChanged;
        public int m_nGlobalRankNew;
        public int m_nGlobalRankPrevious;
    }

    public static class SteamUserStats {

        private static bool requested;
        private static readonly Dictionary<string, double> stats = new Dictionary<string, double>();
        private static readonly HashSet<string> achieved = new HashSet<string>();
        private static readonly Dictionary<string, ulong> leaderboardHandles = new Dictionary<string, ulong>();
        // Each board's entries: the score of each user.
        private static readonly Dictionary<ulong, Dictionary<ulong, int>> leaderboards = new Dictionary<ulong, Dictionary<ulong, int>>();

        /// <summary>
        /// Until stats are requested, once Steam is started, they can be neither read nor written.
        /// </summary>
        public static bool RequestCurrentStats() {
            // Stats are ready at once and no UserStatsReceived_t is raised, unlike Steam, which
            // fetches them asynchronously and reports through that callback.
            return requested = SteamAPI.User != default;
        }

        public static bool GetStat(string pchName, out int pData) {
            // Any name reads and writes here once stats are requested, unlike Steam, which returns
            // false for a stat not defined for the app.
            pData = requested && stats.TryGetValue(pchName, out double value) ? (int)value : 0;
            return requested;
        }

        public static bool GetStat(string pchName, out float pData) {
            pData = requested && stats.TryGetValue(pchName, out double value) ? (float)value : 0f;
            return requested;
        }

        public static bool SetStat(string pchName, int nData) {
            if(requested) {
                stats[pchName] = nData;
            }
            return requested;
        }

        public static bool SetStat(string pchName, float fData) {
            if(requested) {
                stats[pchName] = fData;
            }
            return requested;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved) {
            pbAchieved = requested && achieved.Contains(pchName);
            return requested;
        }

        public static bool SetAchievement(string pchName) {
            if(requested) {
                achieved.Add(pchName);
            }
            return requested;
        }

        public static bool ClearAchievement(string pchName) {
            if(requested) {
                achieved.Remove(pchName);
            }
            return requested;
        }

        public static bool StoreStats() {
            return requested;
        }

        public static bool ResetAllStats(bool bAchievementsToo) {
            if(requested) {
                stats.Clear();
                if(bAchievementsToo) {
                    achieved.Clear();
                }
            }
            return requested;
        }

        /// <summary>
        /// Answers with the board's handle; a name Steam can't hold is not found.
        /// </summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) {
            LeaderboardFindResult_t result = new LeaderboardFindResult_t();
            if(!string.IsNullOrEmpty(pchLeaderboardName) && pchLeaderboardName.Length <= 128) {
                // An unknown name creates a new board here, unlike Steam's FindLeaderboard, which
                // only finds existing ones and leaves creation to FindOrCreateLeaderboard.
                if(!leaderboardHandles.TryGetValue(pchLeaderboardName, out ulong handle)) {
                    leaderboardHandles.Add(pchLeaderboardName, handle = (ulong)leaderboards.Count + 1);
                    leaderboards.Add(handle, new Dictionary<ulong, int>());
                }
                result.m_hSteamLeaderboard.m_SteamLeaderboard = handle;
                result.m_bLeaderboardFound = 1;
            }
            return SteamAPI.Call(result);
        }

        /// <summary>
        /// Records the user's score; with KeepBest only a higher score replaces the stored one.
        /// </summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount) {
            if(!leaderboards.TryGetValue(hSteamLeaderboard.m_SteamLeaderboard, out Dictionary<ulong, int> entries)) {
                return SteamAPICall_t.Invalid;
            }
            ulong user = SteamAPI.User.m_SteamID;
            bool hadEntry = entries.TryGetValue(user, out int stored);
            LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t {
                m_bSuccess = 1,
                m_nScore = nScore,
                m_nGlobalRankPrevious = hadEntry ? Rank(entries, stored) : 0,
            };
            if(!hadEntry || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate || nScore > stored) {
                entries[user] = nScore;
                result.m_bScoreChanged = 1;
            }
            result.m_nGlobalRankNew = Rank(entries, entries[user]);
            return SteamAPI.Call(result);
        }

        // Rank 1 is the highest score.
        private static int Rank(Dictionary<ulong, int> entries, int score) {
            return 1 + entries.Values.Count(entry => entry > score);
        }
    }
}
