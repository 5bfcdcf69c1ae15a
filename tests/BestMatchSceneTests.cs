/*
 * Tests the best-match replay scene. Each test plays in the main scene through the host's drags,
 * taps and buttons, starts again from the directory that game used, and opens the replay with the
 * WatchBestMatch button. The replay player is read through its singleton. Its score text, chain
 * length and board are compared with what the recorded move produced, after a three-unit wait that
 * lets the replay run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Play;

/// <summary>
/// BestMatchScene: the replay of the recorded best chain and the menu.
/// </summary>
public class BestMatchSceneTests
{
    static BestmatchPlayer Replay => BestmatchPlayer.instance;

    /// <summary>From the home screen of the next start, as the saved best match is watched.</summary>
    static void Watch(string dir)
    {
        // Passing the earlier game's directory makes this start read what that game saved.
        Start(dir);
        Host.Button("WatchBestMatch");
        Assert.Equal("BestMatchScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PlayFliesTheRecordedRingToItsCellAndTheChainEndsAtTheGamesScore()
    {
        string dir = Start();
        Tutorial();
        Watch(dir);
        // Before Play the replay shows score 21, the score before the chain's matches, and a
        // two-round chain.
        Assert.Equal("21", Replay.scoreText.text);
        Assert.Equal("2", Replay.chainLengthText.text);
        Assert.Equal(4, Replay.ringsOnBoard.Count);

        Host.Tap("PlayButton");
        Host.Wait(3);
        // 21 before the chain plus its 70 points gives the game's 91, with one ring left whose
        // outer ring has color 5.
        Assert.Equal("91", Replay.scoreText.text);
        Assert.Equal(5, Replay.ringsOnBoard2D[0, 4].outerRingColor);
        Assert.Single(Replay.ringsOnBoard);
        Assert.True(BM_MenuController.instance.menuPopup.activeSelf);
    }

    [Fact]
    public void PlayMovesTheRecordedBrushOntoItsRingAndPaintsIt()
    {
        string dir = NewGame();
        Board();
        Game.giftScore = 297;
        Host.Drag("NextRing_1", "Grid_4_4");
        Host.Button("OpenPopupGift");
        Host.Button("UnlockGift");
        // m and k % 5 + 1 are colors other than the brush's k, e.g. k = 3 gives m = 5 and 4.
        int k = Game.giftIndex, m = (k + 1) % 5 + 1;
        Board(new[] { 0, 0, 0, k }, new[] { 1, 0, m, k }, new[] { 2, 0, 0, k % 5 + 1 }, new[] { 1, 1, 0, m }, new[] { 1, 2, 0, m });
        int before = Game.score;
        Host.Drag(GameObject.FindWithTag("BrushGift").name, "Grid_2_0");
        int score = Game.score;

        Watch(dir);
        // The recorded chain score equals what the brush move added to the game's score.
        Assert.Equal(score - before, Replay.matchChainScore);
        Host.Tap("PlayButton");
        Host.Wait(3);
        Assert.Equal(score.ToString(), Replay.scoreText.text);
        Assert.Empty(Replay.ringsOnBoard);
        Assert.Null(GameObject.FindWithTag("BrushGift"));
    }

    [Fact]
    public void ReplayShowsTheHammerThatWasOut()
    {
        string dir = NewGame();
        // With secondGift set, ChooseGift returns index 0, the hammer.
        Game.giftBoxController.firstGift = false;
        Game.giftBoxController.secondGift = true;
        Game.giftScore = 297;
        Host.Drag("NextRing_1", "Grid_4_4");
        Host.Button("OpenPopupGift");
        Host.Button("UnlockGift");
        Board(new[] { 0, 0, 0, 1 }, new[] { 1, 0, 2, 1 }, new[] { 1, 1, 0, 2 }, new[] { 1, 2, 0, 2 });
        Next(0, 1);
        Host.Drag("NextRing_1", "Grid_2_0");

        Watch(dir);
        Assert.NotNull(GameObject.FindWithTag("HammerGift"));
    }

    [Fact]
    public void MenuReplaysAgainShowsLeaderboardsAndRestartsWithAnInterstitial()
    {
        string dir = Start();
        Tutorial();
        Watch(dir);
        Host.Tap("PlayButton");
        Host.Wait(3);

        // A second Play replays the chain from the start and ends at the same 91.
        Host.Tap("PlayButton");
        Assert.True(Replay.watchMatch);
        Host.Wait(3);
        Assert.Equal("91", Replay.scoreText.text);

        Assert.Contains("[leaderboard]", Output(() => Host.Tap("LeaderboardsButton")));
        Assert.Contains("[ad] interstitial shown", Output(() => Host.Tap("RestartButton")));
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.True(Game.home.activeSelf);

        // Opening the replay and going straight back must not restart the music.
        Assert.DoesNotContain("[sound] music", Output(() => { Host.Button("WatchBestMatch"); Host.Back(); }));
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
    }
}
