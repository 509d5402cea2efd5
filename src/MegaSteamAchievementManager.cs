/*
 * Keeps the registered achievements in one process-wide table keyed by achievement name and moves
 * progress toward unlocking them. Every Add overload builds an achievement and passes it to the
 * one that checks for duplicates. Increment and Earn look achievements up by name and skip unknown
 * or already earned ones. Both can push the change to Steam through the stat manager.
 */
using System.Collections.Generic;
using Steamworks;

public static class MegaSteamAchievementManager {

    private static readonly Dictionary<string, MegaSteamAchievement> achievements = new Dictionary<string, MegaSteamAchievement>();

    public static IEnumerable<MegaSteamAchievement> Enumerable { get { return achievements.Values; } }

    public static MegaSteamAchievement Get (string name) {
        // Throws KeyNotFoundException for a name never added; TryGet is the form that does not
        // throw.
        return achievements[name];
    }

    public static bool TryGet(string name, out MegaSteamAchievement achievement) {
        return achievements.TryGetValue(name, out achievement);
    }

    public static void Add(MegaSteamAchievement achievement) {
        // The first achievement registered under a name wins, and later ones with that name are
        // dropped silently.
        if(!achievements.ContainsKey(achievement.Name)) {
            achievements.Add(achievement.Name, achievement);
        }
    }

    public static void Add(string name) {
        Add(new MegaSteamAchievement(name));
    }

    public static void Add(string name, MegaSteamStat stat) {
        Add(new MegaSteamAchievement(name, stat));
    }

    public static void Add(string name, string statName, IntRange range) {
        Add(new MegaSteamAchievement(name, statName, range));
    }

    public static void Add(string name, string statName, FloatRange range) {
        Add(new MegaSteamAchievement(name, statName, range));
    }

    public static void Add(string name, string statName, int statMin, int statMax) {
        Add(new MegaSteamAchievement(name, statName, statMin, statMax));
    }

    public static void Add(string name, string statName, float statMin, float statMax) {
        Add(new MegaSteamAchievement(name, statName, statMin, statMax));
    }

    public static void Increment(string achievementName, int amount = 1, bool store = false) {
        if(TryGet(achievementName, out MegaSteamAchievement achievement) && !achievement.Earned) {
            // Uses the int side of the stat. Example: range 0 to 10, value 8 and amount 3 give 11,
            // which reaches 10, so Earned is set and the value is pinned back to 10.
            achievement.Stat.IntValue += amount;
            if(achievement.Stat.IntValue >= achievement.Stat.IntRange.Max) {
                achievement.Earned = true;
            }
            if(store) {
                MegaSteamStatManager.StoreStats();
            }
        }
    }

    public static void Earn(string achievementName, bool storeOnEarned = false) {
        if(TryGet(achievementName, out MegaSteamAchievement achievement) && !achievement.Earned) {
            achievement.Earned = true;
            if(storeOnEarned) {
                MegaSteamStatManager.StoreStats();
            }
        }
    }

}
