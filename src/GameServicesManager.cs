using UnityEngine;

public class GameServicesManager : MonoBehaviour
{
    // Id of the leaderboard of the game.
    private const string leaderboardId = "YOUR_LEADERBOARD_ID";

    // Singleton.
    public static GameServicesManager instance = null;

    void Awake()
    {
        // Singleton.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            // Signs the player in to the game services.
            Social.localUser.Authenticate(success => { });
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Reports the achievement as complete.
    /// </summary>
    /// <param name="id">Id of the achievement.</param>
    public void UnlockAchievement(string id)
    {
        Social.ReportProgress(id, 100.0, success => { });
    }

    /// <summary>
    /// Posts the score to the leaderboard.
    /// </summary>
    /// <param name="score">Score of the player.</param>
    public void PostScoreToLeaderBoard(int score)
    {
        Social.ReportScore(score, leaderboardId, success => { });
    }

    /// <summary>
    /// Shows the leaderboards.
    /// </summary>
    public void ShowLeaderboards()
    {
        Social.ShowLeaderboardUI();
    }
}
