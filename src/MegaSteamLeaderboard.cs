/*
 * Represents one Steam leaderboard, looked up by name as soon as it is constructed. The find
 * result arrives later through the call manager and sets the handle and Found. Score uploads need
 * Found and report their outcome only as Unity log messages.
 */
using Steamworks;
using UnityEngine;

public class MegaSteamLeaderboard {

    protected SteamLeaderboard_t handle;
    public string Name { get; protected set; }
    public bool Found { get; protected set; }

    public MegaSteamLeaderboard(string name) {
        // Name is assigned inside the argument, before FindLeaderboard is called with it.
        MegaSteamCallManager.SetCallResult<LeaderboardFindResult_t>(SteamUserStats.FindLeaderboard(Name = name), LeaderboardFindResult);
    }

    private void LeaderboardFindResult(LeaderboardFindResult_t param, bool bIOFailure) {
        handle = param.m_hSteamLeaderboard;
        // On an IO failure the short circuit skips the assignment, so Found keeps its earlier
        // value, which is false for a new instance.
        if(bIOFailure || !(Found = param.m_bLeaderboardFound == 1)) {
            Debug.LogWarning($"Leaderboard {Name} was not found!");
        }
    }

    public void UploadScore(int score, ELeaderboardUploadScoreMethod method = ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, int[] details = null) {
        if(!Found) {
            throw new System.InvalidOperationException("Leaderboard was not (yet) found.");
        }

        // details is optional; when it is null, a count of 0 is sent.
        MegaSteamCallManager.SetCallResult<LeaderboardScoreUploaded_t>(
            SteamUserStats.UploadLeaderboardScore(handle, method, score, details, details != null ? details.Length : 0), LeaderboardScoreUploaded);
    }

    private void LeaderboardScoreUploaded(LeaderboardScoreUploaded_t param, bool bIOFailure) {
        if(bIOFailure || param.m_bSuccess == 0) {
            Debug.LogWarning("Leaderboard Upload Score Failed!");
            return;
        }

        if(param.m_bScoreChanged == 0) {
            Debug.Log($"Leaderboard score {param.m_nScore} was not an improvement over previous score.");
            return;
        }

        if(param.m_nGlobalRankNew == param.m_nGlobalRankPrevious) {
            Debug.Log($"Leaderboard score set to {param.m_nScore} but rank was unchanged at {param.m_nGlobalRankNew}.");
            return;
        }

        Debug.Log($"Leaderboard score set to {param.m_nScore} and rank changed from {param.m_nGlobalRankPrevious} to {param.m_nGlobalRankNew}!");
    }

}
