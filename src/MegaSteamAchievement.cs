/*
 * Wraps one Steam achievement, addressed by its API name, and can tie it to a progress stat.
 * Reading Earned asks Steam each time it is read. Writing Earned sets or clears the achievement
 * and pins the linked stat to its range's maximum or minimum, so progress matches the unlock
 * state. No store call is made here; the manager's StoreStats does that.
 */
using Steamworks;

public class MegaSteamAchievement {
    public string Name { get; set; }
    public MegaSteamStat Stat { get; set; }

    public bool Earned {
        get {
            // False when the lookup itself fails, such as for an unknown name, as well as when the
            // achievement is still locked.
            return (SteamUserStats.GetAchievement(Name, out bool pbAchieved) && pbAchieved);
        }
        set {
            if(value) {
                SteamUserStats.SetAchievement(Name);
                if(Stat != null) {
                    // Any stat type other than int is handled as a float.
                    if(Stat.Type == typeof(int)) {
                        Stat.IntValue = Stat.IntRange.Max;
                    } else {
                        Stat.FloatValue = Stat.FloatRange.Max;
                    }
                }
            } else {
                SteamUserStats.ClearAchievement(Name);
                if(Stat != null) {
                    if(Stat.Type == typeof(int)) {
                        Stat.IntValue = Stat.IntRange.Min;
                    } else {
                        Stat.FloatValue = Stat.FloatRange.Min;
                    }
                }
            }
        }
    }

    public MegaSteamAchievement(string name) {
        Name = name;
    }

    public MegaSteamAchievement(string name, MegaSteamStat stat) {
        Name = name;
        Stat = stat;
    }

    public MegaSteamAchievement(string name, string statName, IntRange range) {
        Name = name;
        Stat = new MegaSteamStat(statName, range);
    }
    public MegaSteamAchievement(string name, string statName, FloatRange range) {
        Name = name;
        Stat = new MegaSteamStat(statName, range);
    }

    /// <summary>
    /// Example: ("A", "Kills", 0, 10) makes an int stat with range 0 to 10, so earning sets it to
    /// 10 and clearing sets it to 0.
    /// </summary>
    public MegaSteamAchievement(string name, string statName, int statMin, int statMax) {
        Name = name;
        Stat = new MegaSteamStat(statName, new IntRange(statMin, statMax));
    }

    public MegaSteamAchievement(string name, string statName, float statMin, float statMax) {
        Name = name;
        Stat = new MegaSteamStat(statName, new FloatRange(statMin, statMax));
    }

}
