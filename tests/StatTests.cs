/*
 * Checks how MegaSteamStat and MegaSteamStatManager clamp and store Steam stats.
 * MegaSteamAchievementManager ties each achievement to an optional stat: earning sets the stat to
 * its maximum, clearing sets it to its minimum, and increments stop at the maximum.
 */
using Steamworks;
using Xunit;

public class StatTests {

    public StatTests() {
        Game.Start();
        // Runs before every test, so current stats are requested and confirmed before any stat is
        // read or written.
        Assert.True(MegaSteamStatManager.RequestCurrentStats());
    }

    [Fact]
    public void WritesAreClampedReadBackStoredAndReset() {
        MegaSteamStat kills = new MegaSteamStat("kills", 0, 100);
        // Writes are clamped to the range given at construction: 150 becomes 100 and -5 becomes 0.
        kills.IntValue = 150;
        Assert.Equal(100, kills.IntValue);
        kills.IntValue = -5;
        Assert.Equal(0, kills.IntValue);
        MegaSteamStat accuracy = new MegaSteamStat("accuracy", 0f, 1f);
        accuracy.FloatValue = 1.5f;
        Assert.Equal(1f, accuracy.FloatValue);
        // An int stat keeps the default float range, 0..0.
        kills.FloatValue = 5f;
        Assert.Equal(0f, kills.FloatValue);

        Assert.True(MegaSteamStatManager.SetStat("deaths", 3));
        Assert.True(MegaSteamStatManager.GetStat("deaths", out int deaths));
        Assert.Equal(3, deaths);
        Assert.True(MegaSteamStatManager.StoreStats());
        // Resetting brings the stored 3 back to 0.
        Assert.True(MegaSteamStatManager.ResetAllStats(false));
        Assert.True(MegaSteamStatManager.GetStat("deaths", out deaths));
        Assert.Equal(0, deaths);
    }

    [Fact]
    public void IncrementEarnsAtTheMaxAndPinsTheStat() {
        MegaSteamAchievementManager.Add("ACH_TEN", "stat_ten", 0, 10);
        MegaSteamAchievement achievement = MegaSteamAchievementManager.Get("ACH_TEN");

        MegaSteamAchievementManager.Increment("ACH_TEN", 9);
        Assert.False(achievement.Earned);
        Assert.Equal(9, achievement.Stat.IntValue);
        // 9 + 3 = 12 passes the maximum of 10, so the stat is pinned at 10 and the achievement is
        // earned.
        MegaSteamAchievementManager.Increment("ACH_TEN", 3, true);
        Assert.True(achievement.Earned);
        Assert.Equal(10, achievement.Stat.IntValue);
        // Once the stat is at the maximum, further increments leave it at 10.
        MegaSteamAchievementManager.Increment("ACH_TEN", 3);
        Assert.Equal(10, achievement.Stat.IntValue);
    }

    [Fact]
    public void EarnClearAndUnknownNames() {
        MegaSteamAchievementManager.Add("ACH_WIN");
        MegaSteamAchievementManager.Earn("ACH_WIN", true);
        Assert.True(MegaSteamAchievementManager.Get("ACH_WIN").Earned);

        MegaSteamAchievementManager.Add("ACH_RANGE", "stat_range", 5, 8);
        // A second Add with the same name is ignored, and the first stat stays attached.
        MegaSteamAchievementManager.Add("ACH_RANGE", "stat_other", 0, 1);
        Assert.True(MegaSteamAchievementManager.TryGet("ACH_RANGE", out MegaSteamAchievement range));
        Assert.Equal("stat_range", range.Stat.Name);
        MegaSteamAchievementManager.Earn("ACH_RANGE");
        Assert.Equal(8, range.Stat.IntValue);
        // Clearing the achievement sets its stat back to the minimum, 5.
        range.Earned = false;
        Assert.False(range.Earned);
        Assert.Equal(5, range.Stat.IntValue);

        MegaSteamAchievementManager.Add("ACH_FLOAT", "stat_float", 0.5f, 2.5f);
        MegaSteamAchievementManager.Earn("ACH_FLOAT");
        Assert.Equal(2.5f, MegaSteamAchievementManager.Get("ACH_FLOAT").Stat.FloatValue);

        // Unknown names are ignored without throwing, and these calls do not add them.
        MegaSteamAchievementManager.Increment("ACH_UNKNOWN");
        MegaSteamAchievementManager.Earn("ACH_UNKNOWN");
        Assert.False(MegaSteamAchievementManager.TryGet("ACH_UNKNOWN", out _));
    }
}
