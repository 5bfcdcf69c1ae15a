/*
 * Drives MainScene through Play's helpers as a player would, with button presses, drags, touches
 * and the back key, and then checks the board, score, coins, popups, ads, sounds and save files.
 * Each test begins with Start or NewGame, which resets the static game on a fresh save folder or
 * on a given one. Restarting with the same folder is how the tests show what was written to disk.
 * Board, Next and FullBoardBut place exact rings before a drag so that each expected score can be
 * traced. A drop is worth 3, a straight line of n rings is worth 5n + 5(n - 3)², each further
 * chain round doubles, and a chain ends with a bonus.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// MainScene, played as a player plays it.
/// </summary>
public class MainSceneTests
{
    /// <summary>
    /// Ten seeds are used, each with a new save folder, so the opening board is checked over
    /// several random draws rather than one.
    /// </summary>
    [Fact]
    public void PlayStartsABoardOfThreeLoneRingsAndThreeUpcoming()
    {
        // CreateRandomlyFilledInCells never fills neighbours, whatever the draw.
        for (int seed = 1; seed <= 10; seed++)
        {
            NewGame(seed: seed);
            Assert.False(Game.home.activeSelf);
            Assert.Equal(25, Game.grids2D.Length);
            Assert.Equal(3, Game.ringsOnBoard.Count);
            Assert.All(Game.ringsOnBoard, ring => Assert.Empty(ring.neighbors));
            // Slot 0 of nextRing is not checked. Slots 1 to 3 must each hold a ring, and Distinct
            // catches the same object sitting in two slots.
            Assert.Equal(3, Game.nextRing.Skip(1).Where(ring => ring != null).Distinct().Count());
        }
    }

    /// <summary>
    /// This is a first start, so Play opens the tutorial's board of six rings instead of a random
    /// one.
    /// </summary>
    [Fact]
    public void TutorialAcceptsOnlyTheShownCellsThenChainsAndIsSavedCompleted()
    {
        string dir = Start();
        Host.Button("Play");
        Assert.Equal(6, Game.ringsOnBoard.Count);
        Assert.True(Game.tutorial.tutorHand.activeSelf);

        // Grid_3_3 is not a cell the tutorial shows, so the drop is refused: the cell stays empty
        // and no drop points are given.
        Host.Drag("NextRing_1", "Grid_3_3");
        Assert.Equal(-1, Outer(3, 3));
        Assert.Equal(0, Game.score);

        Host.Drag("NextRing_1", "Grid_2_1");
        // This is 3 for the drop plus 15 for three in a row (5 × 3 + 5 × 0²), which clears cells
        // (1,1), (2,1) and (3,1).
        Assert.Equal(3 + 15, Game.score);
        Assert.Equal(new[] { -1, -1, -1 }, new[] { Outer(1, 1), Outer(2, 1), Outer(3, 1) });
        Assert.False(GameController.instance.tutorialCompleted);

        // The second shown cell sets off a two-round chain: 3 for the drop, 15 for round one, 30
        // for the doubled round two and a 25 bonus. Added to the 18 already scored, that makes 91.
        Host.Drag("NextRing_1", "Grid_0_4");
        Assert.Equal(18 + 3 + 15 + 30 + 25, Game.score);
        // After the chain, cell (0,4) still holds a ring, and its outer colour is 5.
        Assert.Equal(5, Outer(0, 4));
        Assert.False(Game.tutorial.tutorHand.activeSelf);
        Assert.False(GameController.instance.gameIsPaused);

        // Restarting in the same folder reloads the flag, which shows that the finished tutorial
        // was saved.
        Start(dir);
        Assert.True(GameController.instance.tutorialCompleted);
    }

    [Fact]
    public void DroppedRingLightsItsCellScoresThreeAndTheQueueMovesUp()
    {
        NewGame();
        // Board() with no rings empties the board, so this drop cannot form a match.
        Board();
        GameObject second = Game.nextRing[2];
        GameObject ring = Game.nextRing[1];

        // The ring held over a cell lights it up.
        Vector3 cell = Game.grids2D[1, 1].transform.position;
        // The drag is done by hand: press on the ring, wait one frame, then move the finger to
        // 1.35 units below cell (1,1). Cell (1,1) still lights, so the cell aimed at is the one at
        // that offset above the finger.
        EasyTouch.FingerDown(ring.transform.position);
        Player.Frame();
        EasyTouch.FingerMove(cell - new Vector3(0, 1.35f, 0));
        Player.Run(0.1f);
        Assert.True(Game.grids2D[1, 1].highlighter.activeSelf);
        EasyTouch.FingerUp();
        Host.Settle();

        // The dragged ring's own controller now sits at (1,1) in ringsOnBoard2D, and the highlight
        // goes off once the ring is dropped.
        Assert.Same(ring.GetComponent<RingObjectController>(), Game.ringsOnBoard2D[1, 1]);
        Assert.False(Game.grids2D[1, 1].highlighter.activeSelf);
        Assert.Equal(3, Game.score);
        Assert.Equal("3", Game.scoreText.text);
        // The queue has moved up by one: the ring that was in slot 2 is now in slot 1, and slot 3
        // has been refilled.
        Assert.Same(second, Game.nextRing[1]);
        Assert.NotNull(Game.nextRing[3]);

        // Off the board it goes back to its slot.
        Host.Drag("NextRing_1", "-2.5,4.5");
        Assert.Same(second, Game.nextRing[1]);
        // The ring is back on slot 1's transform to three decimals and the score is unchanged, so
        // nothing was dropped.
        Assert.Equal(Game.nextRingTransform[1].position.x, second.transform.position.x, 3);
        Assert.Equal(Game.nextRingTransform[1].position.y, second.transform.position.y, 3);
        Assert.Equal(3, Game.score);
    }

    [Fact]
    public void FourInARowExplodeInnerColoursMoveOutPlainRingsLeave()
    {
        NewGame();
        // Row y = 0 holds outer colour 1 at x = 0, 1 and 3, and the ring at (1,0) also carries
        // inner colour 2. The ring at (0,1) is colour 1 too, but it is off the row.
        Board(new[] { 0, 0, 0, 1 }, new[] { 1, 0, 2, 1 }, new[] { 3, 0, 0, 1 }, new[] { 0, 1, 0, 1 });
        Next(0, 1);
        // Dropping colour 1 at (2,0) completes four in a row along y = 0.
        Host.Drag("NextRing_1", "Grid_2_0");

        // The plain rings at x = 0, 2 and 3 leave. The ring at (1,0) stays, with its inner 2 now
        // its outer colour and its inner set to 0.
        Assert.Equal(new[] { -1, 2, -1, -1 }, new[] { Outer(0, 0), Outer(1, 0), Outer(2, 0), Outer(3, 0) });
        Assert.Equal(0, Game.ringsOnBoard2D[1, 0].innerCircleColor);
        // The ring at (0,1) touches the line with the same colour but is not in it, so it stays.
        Assert.Equal(1, Outer(0, 1));
        // 3 for the drop, 5 x 4 + 5 x (4 - 3)^2 for the match.
        Assert.Equal(3 + 25, Game.score);
    }

    [Fact]
    public void ChainOfThreeRoundsDoublesEachRoundAndAddsTheLastBonus()
    {
        NewGame();
        // Pinning both pitch ranges to 1 removes the random part of the pitch, so the final pitch
        // shows only the chain's rise.
        SoundManager.instance.lowPitchRange = SoundManager.instance.highPitchRange = 1f;
        // Each round's leftover inner colour completes the next line. Row y = 0 in colour 1 turns
        // (1,0) to 2, column x = 1 in colour 2 turns (1,1) to 3, and row y = 1 in colour 3 clears
        // what is left.
        Board(new[] { 0, 0, 0, 1 }, new[] { 1, 0, 2, 1 },
            new[] { 1, 1, 3, 2 }, new[] { 1, 2, 0, 2 },
            new[] { 0, 1, 0, 3 }, new[] { 2, 1, 0, 3 });
        Next(0, 1);
        string output = Output(() => Host.Drag("NextRing_1", "Grid_2_0"));

        Assert.Empty(Game.ringsOnBoard);
        // This is 3 for the drop, then 15, 30 and 60 as each three-ring round doubles, plus a
        // bonus of 100 for three rounds.
        Assert.Equal(3 + 15 + 30 + 60 + 100, Game.score);
        // The captured output holds one match sound per round, three in all.
        Assert.Equal(3, output.Split('\n').Count(line => line.Trim() == "[sound] matchMadeSound"));
        // The match sound rises in a quick chain.
        Assert.Equal(1.1f, SoundManager.instance.matchSoundSource.pitch, 3);
        Assert.Equal(3, Game.allTimeBestMatchCount);
        // The best chain's score of 208 includes the drop's 3 along with the rounds and the bonus.
        Assert.Equal(208, Game.allTimeBestMatchChainScore);
    }

    [Fact]
    public void ThreeInAnLIsNoMatch()
    {
        NewGame();
        // Two colour-1 rings sit at (0,0) and (0,1). A third one at (1,0) forms an L, not a line.
        Board(new[] { 0, 0, 0, 1 }, new[] { 0, 1, 0, 1 });
        Next(0, 1);
        Host.Drag("NextRing_1", "Grid_1_0");

        // All three rings stay and only the drop's 3 is scored, so a match needs a straight line.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { Outer(0, 0), Outer(0, 1), Outer(1, 0) });
        Assert.Equal(3, Game.score);
    }

    [Fact]
    public void TrashCostsItsPriceThenDoublesItAndWithTooFewCoinsTheRingGoesBack()
    {
        // A new game has 500 coins and a trash price of 250. One trash leaves 250 coins, doubles
        // the price to 500 and saves the game.
        string dir = NewGame();
        Host.Drag("NextRing_1", "TrashCan");
        Assert.Equal(250, Game.totalCoinCount);
        Assert.Equal("500", Game.trashPriceText.text);
        Assert.True(Saved(dir, "game.sav"));

        // With 250 coins against a price of 500 the second trash is refused: the coins are
        // unchanged, the not-enough-coins popup opens and the ring returns to slot 1.
        GameObject ring = Game.nextRing[1];
        Host.Drag("NextRing_1", "TrashCan");
        Assert.Equal(250, Game.totalCoinCount);
        Assert.True(MenuController.instance.popupNotEnoughCoins.activeSelf);
        Assert.Equal("NotEnoughCoins", MenuController.instance.currentPopup);
        Assert.Same(ring, Game.nextRing[1]);
        Assert.Equal(Game.nextRingTransform[1].position.y, ring.transform.position.y, 3);
    }

    [Fact]
    public void GiftsComeWithScoreFirstAFreeBrushThenAPaidHammerThenTooFewCoins()
    {
        NewGame();
        Board(new[] { 2, 2, 0, 1 });
        // A giftScore of 297 is set so that this drop's 3 points bring a gift.
        Game.giftScore = 297;
        // Cell (0,0) does not touch the ring at (2,2), so the drop only scores.
        Host.Drag("NextRing_1", "Grid_0_0");
        Assert.True(Game.thereIsGift);
        Assert.True(Game.giftBoxController.giftBoxOnImage.activeSelf);

        Host.Button("OpenPopupGift");
        // The first gift unlocks for free, so the coins stay at 500.
        Host.Button("UnlockGift");
        Assert.Equal(500, Game.totalCoinCount);
        GameObject brush = GameObject.FindWithTag("BrushGift");
        Vector3 box = brush.transform.position;
        // A brush dropped on the empty cell (1,1) returns to where it started, and the gift stays
        // open.
        Host.Drag(brush.name, "Grid_1_1");
        Assert.Equal(box.y, brush.transform.position.y, 3);
        Assert.True(Game.giftOpened);
        // On a ring, the brush sets the ring's outer colour to giftIndex and uses up the gift,
        // switching the box image off.
        Host.Drag(brush.name, "Grid_2_2");
        Assert.Equal(Game.giftIndex, Outer(2, 2));
        Assert.False(Game.thereIsGift);
        Assert.True(Game.giftBoxController.giftBoxOffImage.activeSelf);

        Game.giftScore = 297;
        Host.Drag("NextRing_1", "Grid_4_0");
        Host.Button("OpenPopupGift");
        Host.Button("UnlockGift");
        // The second gift costs 500, which is every coin held.
        Assert.Equal(0, Game.totalCoinCount);
        GameObject hammer = GameObject.FindWithTag("HammerGift");
        Host.Drag(hammer.name, "Grid_2_2");
        Assert.Equal(-1, Outer(2, 2));

        Game.giftScore = 297;
        Host.Drag("NextRing_1", "Grid_4_4");
        Host.Button("OpenPopupGift");
        Host.Button("UnlockGift");
        // With 0 coins the third gift stays locked, and the not-enough-coins popup opens instead.
        Assert.True(MenuController.instance.popupNotEnoughCoins.activeSelf);
        Assert.False(Game.giftOpened);
    }

    [Fact]
    public void FullBoardGivesOneLastFreeGiftAndGivingItUpEndsTheGame()
    {
        NewGame();
        Game.giftBoxController.firstGift = false;
        Game.giftBoxController.secondGift = true;
        FullBoardBut(4, 4);
        // Colour(4,4) is (4 + 8) % 5 + 1 = 3, so the last ring follows FullBoardBut's pattern,
        // where no two neighbours share a colour. There is no match, and the board is full.
        Next(0, 3);
        Host.Drag("NextRing_1", "Grid_4_4");
        // A full board does not end the game here: a last gift is offered and the tutor hand
        // points to it.
        Assert.True(Game.giftBoxController.oneLastGift);
        Assert.True(Game.giftBoxController.tutorHand.activeSelf);
        Assert.False(Game.gameEnded);

        // The hammer frees a cell: the game goes on.
        Host.Button("OpenPopupGift");
        Host.Button("UnlockGift");
        // The hammer empties (2,2), which leaves 24 rings and clears the last-gift state.
        Host.Drag(GameObject.FindWithTag("HammerGift").name, "Grid_2_2");
        Assert.Equal(24, Game.ringsOnBoard.Count);
        Assert.False(Game.giftBoxController.oneLastGift);

        // Full again with a gift ready: closing the gift popup gives the last gift up.
        Game.giftScore = 297;
        // Colour(2,2) is (2 + 4) % 5 + 1 = 3, so the freed cell is refilled without a match.
        Next(0, Colour(2, 2));
        Host.Drag("NextRing_1", "Grid_2_2");
        Assert.True(Game.giftBoxController.oneLastGift);
        Host.Button("OpenPopupGift");
        // Closing the popup instead of unlocking the gift ends the game and opens the double-coins
        // offer.
        Host.Button("ClosePopupGift");
        Assert.True(Game.gameEnded);
        Assert.True(Game.popupDoubleCoins.activeSelf);
    }

    [Fact]
    public void FullBoardWithoutGiftEndsTheGameWithCoinsAndTheDoubleCoinsOffer()
    {
        string dir = NewGame();
        // 997 plus the drop's 3 ends the game on 1000.
        EndGame(997);

        Assert.True(Game.gameEnded);
        Assert.False(GameController.instance.gameInProgress);
        // The score earns 90 coins on top of the starting 500.
        Assert.Equal(500 + 90, Game.totalCoinCount);
        Assert.Equal(1000, Game.maximumScore);
        // The game save is removed once the game ends.
        Assert.False(Saved(dir, "game.sav"));
        Assert.False(GameController.instance.firstGame);
        Assert.Equal("DoubleCoins", MenuController.instance.currentPopup);
        DisplayScore display = Game.popupDoubleCoins.GetComponent<DisplayScore>();
        Assert.Equal("1000", display.currentScoreValue.text);
        Assert.Equal("90", display.currentCoinsValue.text);
        // The high-score badge shows because 1000 is now the maximum score.
        Assert.True(display.highScoreBadge.activeSelf);

        // Declining leaves the coins at 590 and moves on to game over.
        Host.Button("DoubleCoinsNo");
        Assert.True(Game.popupGameOver.activeSelf);
        Assert.Equal("GameOver", MenuController.instance.currentPopup);
        Assert.Equal(590, Game.totalCoinCount);
    }

    [Fact]
    public void WatchingTheRewardedVideoDoublesTheCoins()
    {
        NewGame();
        EndGame(997);
        // The rewarded video plays to its end, and the 90 coins are credited a second time, so the
        // game-over popup shows 180.
        string output = Output(() => Host.Button("DoubleCoinsYes"));

        Assert.Contains("[ad] rewarded video finished", output);
        Assert.Equal(500 + 90 + 90, Game.totalCoinCount);
        Assert.True(Game.popupGameOver.activeSelf);
        Assert.Equal("180", Game.popupGameOver.GetComponent<DisplayScore>().currentCoinsValue.text);
    }

    [Fact]
    public void GameIsSavedOnPauseAndEvery250PointsAndResumedAtTheNextStart()
    {
        string dir = NewGame();
        Board();
        // 248 plus the drop's 3 is 251, which passes 250, so this drop saves the game.
        Game.score = 248;
        Next(0, 1);
        Host.Drag("NextRing_1", "Grid_2_2");
        Assert.True(Saved(dir, "game.sav"));

        // A second drop brings the score to 254, and pausing saves the game again.
        Host.Drag("NextRing_1", "Grid_0_2");
        Host.Pause();
        // Each ring is coded as x × 100 + y × 10 + outer colour, so a colour-1 ring at (2,2) gives
        // 221. The codes are sorted so that the two boards compare without regard to order.
        int[] rings = Game.ringsOnBoard.Select(r => r.xCoord * 100 + r.yCoord * 10 + r.outerRingColor).OrderBy(r => r).ToArray();
        int next = Game.nextRing[1].GetComponent<RingObjectController>().outerRingColor;

        // Restarting in the same folder and pressing Play resumes the saved game with the same
        // score, rings and next colour.
        Start(dir);
        Host.Button("Play");
        Assert.Equal(254, Game.score);
        Assert.Equal(rings, Game.ringsOnBoard.Select(r => r.xCoord * 100 + r.yCoord * 10 + r.outerRingColor).OrderBy(r => r).ToArray());
        Assert.Equal(next, Game.nextRing[1].GetComponent<RingObjectController>().outerRingColor);
    }

    [Fact]
    public void BestChainIsRecordedWhenLongerOrAsLongWithMorePoints()
    {
        string dir = Start();
        // The tutorial's second drop is the best chain so far: two rounds worth 73, which is its
        // 91 minus the first drop's 18.
        Tutorial();
        Assert.True(Saved(dir, "allTimeBestMatch.sav"));
        Assert.True(Saved(dir, "bestMatch.sav"));
        Assert.Equal(2, Game.allTimeBestMatchCount);
        Assert.Equal(91 - 18, Game.allTimeBestMatchChainScore);

        // A two-round chain with as many points is not recorded.
        Board(new[] { 0, 0, 0, 1 }, new[] { 1, 0, 2, 1 }, new[] { 1, 1, 0, 2 }, new[] { 1, 2, 0, 2 });
        Next(0, 1);
        // Colour 1 at (2,0) completes row y = 0 and turns (1,0) to 2 for column x = 1. That again
        // gives 3 + 15 + 30 + 25 = 73, an equal score, so the tutorial's chain is kept.
        Host.Drag("NextRing_1", "Grid_2_0");
        Assert.Equal(91 - 18, Game.allTimeBestMatchChainScore);
        Assert.Equal(91 - 18, Game.bestMatchSetup.matchChainScore);
        // The kept setup's dropped ring is still the tutorial's one at (0,4).
        Assert.Equal(new[] { 0, 4 }, Game.bestMatchSetup.matchDroppedRing.Take(2));

        // As long with more points (four in the second round) is.
        Board(new[] { 0, 0, 0, 1 }, new[] { 1, 0, 2, 1 }, new[] { 1, 1, 0, 2 }, new[] { 1, 2, 0, 2 }, new[] { 1, 3, 0, 2 });
        // Adding (1,3) makes round two four rings long, so 25 is doubled to 50. The total of 3 +
        // 15 + 50 + 25 = 93 beats 73, so this chain is recorded.
        Next(0, 1);
        Host.Drag("NextRing_1", "Grid_2_0");
        Assert.Equal(3 + 15 + 2 * 25 + 25, Game.allTimeBestMatchChainScore);
        Assert.Equal(3 + 15 + 2 * 25 + 25, Game.bestMatchSetup.matchChainScore);
    }

    [Fact]
    public void ChainsAndScoresUnlockAchievementsAndTheHighScoreIsPosted()
    {
        Start();
        Tutorial();
        // The tutorial's two-round chain unlocks the double-chain achievement.
        Assert.True(Game.achievementDoubleChainUnlocked);
        Game.score = 997;
        Next(0, 1);
        // 997 plus 3 reaches 1000 on this drop, which unlocks Rookie.
        Host.Drag("NextRing_1", "Grid_2_2");
        Assert.True(Game.achievementRookieUnlocked);
        // Ending on 1997 + 3 posts 2000 as the high score.
        EndGame(1997);

        string output = Output(() => GameServicesManager.instance.ShowLeaderboards());
        Assert.Contains("ACHIEVEMENT_ID_DOUBLE_CHAIN 100%", output);
        Assert.Contains("ACHIEVEMENT_ID_ROOKIE 100%", output);
        // No three-round chain was played, so no triple achievement appears.
        Assert.DoesNotContain("TRIPLE", output);
        Assert.Contains(" 2000", output);
    }

    [Fact]
    public void BannerComesFiveSecondsAfterTheBoardAndAdsGoOnPauseAfterTheFirstGame()
    {
        // At the default size of 1080x1920 the banner is 320x50.
        Assert.Contains("[ad] banner loaded (320x50", Output(() => NewGame()));
        EndGame(0);
        // Once the first game has ended, pausing destroys both the banner and the interstitial.
        string output = Output(() => Host.Pause());
        Assert.Contains("[ad] banner destroyed", output);
        Assert.Contains("[ad] interstitial destroyed", output);

        // At 1536x2048 the device counts as a tablet, and the banner is 728x90.
        Start(width: 1536, height: 2048);
        GameController.instance.tutorialCompleted = true;
        Assert.Contains("[ad] banner loaded (728x90", Output(() => Host.Button("Play")));
    }

    [Fact]
    public void SoundSettingsMuteEffectsAndMusic()
    {
        string dir = null;
        // dir is set inside the lambda so that the restart below reuses the same save folder.
        Assert.Contains("[sound] music", Output(() => dir = NewGame()));
        Board();
        Assert.Contains("[sound] dropSound", Output(() => Host.Drag("NextRing_1", "Grid_2_2")));

        PlayerPrefs.SetInt("SoundFXOn", 0);
        PlayerPrefs.SetInt("MusicOn", 0);
        PlayerPrefs.Save();
        // With both settings saved as 0, the restarted game plays no music and no drop sound, and
        // the music source is muted.
        Assert.DoesNotContain("[sound] music", Output(() => NewGame(dir)));
        Board();
        Assert.DoesNotContain("[sound] dropSound", Output(() => Host.Drag("NextRing_1", "Grid_0_2")));
        Assert.True(SoundManager.instance.musicSource.mute);
    }

    [Fact]
    public void BackClosesThePopupOpensPauseAndQuitsFromHome()
    {
        NewGame();
        // Back during play opens the pause popup, and a second Back closes it and resumes the
        // game.
        Host.Back();
        Assert.True(MenuController.instance.popupPause.activeSelf);
        Host.Back();
        Assert.False(MenuController.instance.popupPause.activeSelf);
        Assert.False(GameController.instance.gameIsPaused);

        // The popup switch: the gift popup closes, double coins goes on to game over, game over restarts.
        Board();
        Game.giftScore = 297;
        Host.Drag("NextRing_1", "Grid_2_2");
        Host.Button("OpenPopupGift");
        // Back on the gift popup closes it.
        Host.Back();
        Assert.False(MenuController.instance.popupUnlockGift.activeSelf);
        EndGame(0);
        // Back on double coins moves on to game over, and Back on game over starts a new game with
        // three rings.
        Host.Back();
        Assert.True(Game.popupGameOver.activeSelf);
        Host.Back();
        Assert.False(Game.home.activeSelf);
        Assert.Equal(3, Game.ringsOnBoard.Count);
        Assert.False(Game.gameEnded);

        // A fresh start sits on the home screen, and Back there quits.
        Start();
        Host.Back();
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void CoinPacksCreditShowAndSaveCoins()
    {
        string dir = Start();
        // The small pack adds 5000 to the starting 500, and the large pack then adds 35000, for
        // 40500.
        Game.LoadSmallCoinPack();
        Assert.Equal("5500", Game.homeDisplay.coinCountText.text);
        Game.LoadLargeCoinPack();
        Assert.Equal("40500", Game.coinCountText.text);

        // Restarting in the same folder shows that the credited coins were saved.
        Start(dir);
        Assert.Equal(40500, Game.totalCoinCount);
    }

    [Fact]
    public void TabletGetsHdRingsAtHalfScaleAndBandsSitOnTheScreenEdges()
    {
        // At 1536x2048 the device is a tablet, which uses the HD ring prefab and a scale of 0.5
        // for next rings.
        Start(width: 1536, height: 2048);
        GameController.instance.tutorialCompleted = true;
        Host.Button("Play");
        Assert.Equal("tablet", GameController.instance.deviceType);
        // Instantiated copies start with their prefab's name, so this prefix shows which prefab
        // was used.
        Assert.StartsWith(Game.ringPrefabHD.name, Game.ringsOnBoard[0].name);
        Assert.Equal(0.5f, Game.nextRing[1].transform.localScale.x, 3);

        Vector2 world = GameController.instance.worldSize;
        // Half the world size marks the screen edge. The top band's top edge and each corner's
        // outer edge sit on it, to three decimals.
        Assert.Equal(world.y / 2, Game.topBand.transform.position.y + Game.topBandImage.bounds.size.y / 2, 3);
        Assert.Equal(-world.x / 2, Game.bottomLeftCorner.transform.position.x - Game.bottomLeftCornerImage.bounds.size.x / 2, 3);
        Assert.Equal(world.x / 2, Game.bottomRightCorner.transform.position.x + Game.bottomRightCornerImage.bounds.size.x / 2, 3);
    }
}
