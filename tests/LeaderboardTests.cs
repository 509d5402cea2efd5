/*
 * Checks MegaSteamLeaderboard and its manager by capturing the console lines they log. A board is
 * looked up when it is constructed, and it becomes usable once Found turns true after frames are
 * pumped.
 */
using System;
using Xunit;

public class LeaderboardTests {

    public LeaderboardTests() {
        Game.Start();
    }

    [Fact]
    public void UploadsLogTheScoreAndRankChanges() {
        MegaSteamLeaderboard leaderboard = new MegaSteamLeaderboard("Best Times");
        Game.Frames();
        Assert.True(leaderboard.Found);

        string log = Game.ReadConsole(() => {
            leaderboard.UploadScore(50);
            Game.Frames();
            leaderboard.UploadScore(80);
            Game.Frames();
            // 60 is lower than the stored 80, so it is reported as no improvement.
            leaderboard.UploadScore(60);
            Game.Frames();
        });

        Assert.Equal(new[] {
            "Leaderboard score set to 50 and rank changed from 0 to 1!",
            "Leaderboard score set to 80 but rank was unchanged at 1.",
            "Leaderboard score 60 was not an improvement over previous score.",
        }, log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void BoardsNotFoundWarnAndTheManagerSkipsThem() {
        MegaSteamLeaderboard missing = null;
        string log = Game.ReadConsole(() => {
            missing = new MegaSteamLeaderboard("");
            Game.Frames();
        });
        Assert.False(missing.Found);
        Assert.Contains("Leaderboard  was not found!", log);
        Assert.Throws<InvalidOperationException>(() => missing.UploadScore(1));

        log = Game.ReadConsole(() => {
            MegaSteamLeaderboardManager.Add("Weekly");
            MegaSteamLeaderboardManager.UploadScore("Weekly", 5);
            MegaSteamLeaderboardManager.UploadScore("Unknown", 5);
            Game.Frames();
        });
        // Nothing is logged. The upload to Weekly came before its board was found and was dropped,
        // and the unknown name is ignored without a warning.
        Assert.Equal("", log);
        Assert.True(MegaSteamLeaderboardManager.Get("Weekly").Found);
        log = Game.ReadConsole(() => {
            MegaSteamLeaderboardManager.UploadScore("Weekly", 5);
            Game.Frames();
        });
        // The rank changing from 0 shows that the earlier upload of 5 never reached the board.
        Assert.Contains("Leaderboard score set to 5 and rank changed from 0 to 1!", log);
    }
}
