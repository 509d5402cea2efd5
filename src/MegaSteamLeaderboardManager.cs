/*
 * Process-wide registry of leaderboards by name; the first one added under a name is kept and
 * later ones are dropped.
 */
using System.Collections.Generic;

public class MegaSteamLeaderboardManager {

    private static readonly Dictionary<string, MegaSteamLeaderboard> leaderboards = new Dictionary<string, MegaSteamLeaderboard>();

    public static IEnumerable<MegaSteamLeaderboard> Enumerable { get { return leaderboards.Values; } }

    public static MegaSteamLeaderboard Get(string name) {
        return leaderboards[name];
    }

    public static bool TryGet(string name, out MegaSteamLeaderboard leaderboard) {
        return leaderboards.TryGetValue(name, out leaderboard);
    }

    public static void Add(MegaSteamLeaderboard leaderboard) {
        if(!leaderboards.ContainsKey(leaderboard.Name)) {
            leaderboards.Add(leaderboard.Name, leaderboard);
        }
    }

    public static void Add(string name) {
        // The leaderboard, and so its find request, is created before Add checks for a duplicate
        // name.
        Add(new MegaSteamLeaderboard(name));
    }

    public static void UploadScore(string name, int score) {
        // Unknown or not-yet-found leaderboards are skipped silently, whereas the instance method
        // throws when the board was not found.
        if(TryGet(name, out MegaSteamLeaderboard steamLeaderboard) && steamLeaderboard.Found) {
            steamLeaderboard.UploadScore(score);
        }
    }
}
