using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// The Unity player's part, for the console program and the tests: starts the game, runs frames, turns
/// commands into touches and keys, and tells what the screen shows.
/// </summary>
public static class Host
{
    /// <summary>Longest time Settle waits for the game to be still, in simulated seconds.</summary>
    public const float SettleSeconds = 6f;

    /// <summary>Frames in a row with nothing waiting after which Settle deems the game still.</summary>
    public const int SettleFrames = 5;

    /// <summary>Finger moves of a drag, each followed by a frame.</summary>
    public const int DragSteps = 10;

    // Frames the finger rests over the target before it is lifted.
    const int DragRestFrames = 5;

    // Drag keeps the dragged object this far above the finger.
    static readonly Vector3 dragOffset = new Vector3(0f, 1.35f, 0f);

    // GameController ignores a back key pressed within 0.5 s of the last one.
    const float BackKeyInterval = 0.6f;
    static float lastBackTime;

    /// <summary>
    /// Starts the game as the Unity player does on a device: clean engine, device settings, MainScene loaded.
    /// </summary>
    /// <param name="dataDir">Folder of the saves (Application.persistentDataPath); made if missing.</param>
    /// <param name="width">Screen width in pixels.</param>
    /// <param name="height">Screen height in pixels (1536x2048 is a tablet).</param>
    /// <param name="seed">Seed of UnityEngine.Random.</param>
    public static void Start(string dataDir, int width = 1080, int height = 1920, int seed = 0)
    {
        Player.Reset();
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = Path.GetFullPath(dataDir);
        Application.platform = RuntimePlatform.Android;
        Screen.width = width;
        Screen.height = height;
        Screen.dpi = 440;
        Input.heldKeys.Clear();
        UnityEngine.Random.InitState(seed);
        lastBackTime = 0;

        Scenes.Register();
        SceneManager.LoadScene("MainScene");
        Settle();
    }

    /// <summary>
    /// Runs one command line: button NAME, tap OBJECT, drag OBJECT TARGET, back, wait SECONDS, pause, resume, quit.
    /// </summary>
    /// <returns>false once the game has quit.</returns>
    public static bool Command(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return !Application.hasQuit;
        }

        string command = words[0].ToLowerInvariant();
        switch (command)
        {
            case "button":
                Button(Argument(words, 1, "button NAME"));
                break;
            case "tap":
                Tap(Argument(words, 1, "tap OBJECT"));
                break;
            case "drag":
                Drag(Argument(words, 1, "drag OBJECT TARGET"), Argument(words, 2, "drag OBJECT TARGET"));
                break;
            case "back":
                Back();
                break;
            case "wait":
                float seconds;
                if (!float.TryParse(Argument(words, 1, "wait SECONDS"), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    throw new ArgumentException("usage: wait SECONDS");
                }
                Wait(seconds);
                break;
            case "pause":
                Pause();
                break;
            case "resume":
                Resume();
                break;
            case "quit":
                Quit();
                break;
            default:
                throw new ArgumentException("unknown command: " + words[0]);
        }

        return !Application.hasQuit;
    }

    /// <summary>
    /// A UI button of MainScene: MenuController.CallMethod(method) (Play, OpenPopupGift, UnlockGift, DoubleCoinsYes, ...).
    /// Only a button that is on the screen can be pressed (see ButtonShown).
    /// </summary>
    public static void Button(string method)
    {
        if (MenuController.instance == null || GameManager.instance == null)
        {
            throw new ArgumentException("no MainScene buttons on the screen");
        }
        if (!ButtonShown(method))
        {
            throw new ArgumentException("no button " + method + " on the screen");
        }

        MenuController.instance.CallMethod(method);
        Settle();
    }

    /// <summary>
    /// Is the button calling this MenuController method on the screen now? The home screen has Play and
    /// WatchBestMatch; the board the pause button and the gift box (while their colliders are on); each popup its
    /// own buttons. The transparent layer behind a popup covers the home screen and the board.
    /// </summary>
    public static bool ButtonShown(string method)
    {
        GameManager gm = GameManager.instance;
        MenuController menu = MenuController.instance;
        bool covered = gm.transparentLayer.activeSelf;
        bool home = gm.home.activeSelf && !covered;
        bool board = !gm.home.activeSelf && !covered;

        switch (method)
        {
            case "Play":
                return home;
            case "WatchBestMatch":
                return home || WatchButtonShown(gm.popupDoubleCoins) || WatchButtonShown(gm.popupGameOver);
            case "OpenPopupPause":
                return board && gm.collidersToTurnoff[2].enabled;
            case "OpenPopupGift":
                return board && gm.collidersToTurnoff[1].enabled;
            case "ClosePopupPause":
                return menu.popupPause.activeSelf;
            case "ClosePopupSettings":
                return menu.popupSettings.activeSelf;
            case "ClosePopupStore":
                return menu.popupStore.activeSelf;
            case "ClosePopupNotEnoughCoins":
                return menu.popupNotEnoughCoins.activeSelf;
            case "ClosePopupSuccess":
                return menu.popupSuccess.activeSelf;
            case "ClosePopupFailure":
                return menu.popupFailure.activeSelf;
            case "ClosePopupRestoreSuccess":
                return menu.popupRestoreSuccess.activeSelf;
            case "ClosePopupRestoreFailure":
                return menu.popupRestoreFailure.activeSelf;
            case "UnlockGift":
            case "ClosePopupGift":
                return menu.popupUnlockGift.activeSelf;
            case "DoubleCoinsYes":
            case "DoubleCoinsNo":
                return gm.popupDoubleCoins.activeSelf;
            case "Restart":
                return gm.popupGameOver.activeSelf;
            default:
                return false;
        }
    }

    static bool WatchButtonShown(GameObject popup)
    {
        return popup.activeSelf && popup.GetComponent<DisplayScore>().watchBestMatchButton.activeSelf;
    }

    /// <summary>
    /// A finger taps the named object (down and up on its position).
    /// </summary>
    public static void Tap(string obj)
    {
        Vector3 point = Point(FindShown(obj));
        EasyTouch.FingerDown(point);
        Player.Frame();
        EasyTouch.FingerUp();
        Settle();
    }

    /// <summary>
    /// A finger drags the named object until it sits over the target, as a player moves it, then lifts.
    /// </summary>
    /// <param name="obj">Object to drag, e.g. NextRing_1 or a gift.</param>
    /// <param name="target">An object's name (Grid_2_1, TrashCan) or a world point "x,y".</param>
    public static void Drag(string obj, string target)
    {
        GameObject go = FindShown(obj);
        Vector3 goal = TargetPoint(target);
        Vector3 start = Point(go);

        // Drag holds the object above the finger: aim the finger below the goal.
        Vector3 fingerGoal = goal - dragOffset;
        Vector3 finger = start + (fingerGoal - start) / DragSteps;

        EasyTouch.FingerDown(start);
        Player.Frame();
        EasyTouch.FingerMove(finger);
        Player.Frame();

        // From now on the object follows the finger: correct the aim for where it was taken up.
        Vector3 hold = Point(go) - finger;
        Vector3 fingerStart = finger;
        fingerGoal = goal - hold;
        for (int i = 2; i <= DragSteps; i++)
        {
            finger = fingerStart + (fingerGoal - fingerStart) * ((i - 1f) / (DragSteps - 1f));
            EasyTouch.FingerMove(finger);
            Player.Frame();
        }

        for (int i = 0; i < DragRestFrames; i++)
        {
            Player.Frame();
        }

        EasyTouch.FingerUp();
        Settle();
    }

    /// <summary>
    /// The Android back key, held for one frame.
    /// </summary>
    public static void Back()
    {
        float sinceLast = Time.time - lastBackTime;
        if (sinceLast < BackKeyInterval)
        {
            Player.Run(BackKeyInterval - sinceLast);
        }

        Input.heldKeys.Add(KeyCode.Escape);
        Player.Frame();
        Input.heldKeys.Remove(KeyCode.Escape);
        lastBackTime = Time.time;
        Settle();
    }

    /// <summary>
    /// Lets the game run for the given simulated seconds.
    /// </summary>
    public static void Wait(float seconds)
    {
        Player.Run(seconds);
    }

    /// <summary>
    /// The app goes to the background (OnApplicationPause(true)).
    /// </summary>
    public static void Pause()
    {
        Player.SendToAll("OnApplicationPause", true);
        Settle();
    }

    /// <summary>
    /// The app comes back (OnApplicationPause(false)).
    /// </summary>
    public static void Resume()
    {
        Player.SendToAll("OnApplicationPause", false);
        Settle();
    }

    /// <summary>
    /// The app is closed (OnApplicationQuit to every script).
    /// </summary>
    public static void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Runs frames until the game is still: nothing waiting (coroutine, Invoke, scene load) for a few frames in a
    /// row (SettleFrames), as the scripts also act on flags at their next Update; at most SettleSeconds of simulated
    /// time.
    /// </summary>
    public static void Settle()
    {
        float end = Time.time + SettleSeconds;
        int stillFrames = 0;
        while (!Application.hasQuit && stillFrames < SettleFrames && Time.time < end)
        {
            Player.Frame();
            stillFrames = Player.IsBusy() ? 0 : stillFrames + 1;
        }
    }

    /// <summary>
    /// What the screen shows, as text.
    /// </summary>
    public static string ScreenText()
    {
        StringBuilder text = new StringBuilder();
        if (Application.hasQuit)
        {
            text.AppendLine("(the game has quit)");
            return text.ToString();
        }

        string scene = SceneManager.GetActiveScene().name;
        text.AppendLine("== " + scene + " ==");
        if (scene == "MainScene" && GameManager.instance != null)
        {
            MainScreen(text, GameManager.instance);
        }
        else if (scene == "BestMatchScene" && BestmatchPlayer.instance != null)
        {
            BestMatchScreen(text, BestmatchPlayer.instance);
        }

        return text.ToString();
    }

    static void MainScreen(StringBuilder text, GameManager gm)
    {
        if (gm.home.activeSelf)
        {
            text.AppendLine("home screen   coins " + Text(gm.homeDisplay.coinCountText));
        }
        else
        {
            string line = "score " + Text(gm.scoreText) + "   best " + Text(gm.maximumScoreText)
                + "   coins " + Text(gm.coinCountText) + "   trash " + Text(gm.trashPriceText);
            line += Bonus(gm.bonusScoreText, gm.bonusScoreAnimator);
            text.AppendLine(line);

            GiftBoxController box = gm.giftBoxController;
            string boxState = box.giftBoxOnImage.activeSelf ? "ready" : (gm.giftOpened ? "opened" : "empty");
            line = "gift " + gm.giftScore + "/" + gm.giftTotal + "   box " + boxState;
            GameObject gift = GiftObject();
            if (gift != null)
            {
                line += "   gift " + gift.name;
            }
            if (box.tutorHand.activeSelf)
            {
                line += "   hand on the gift box (one last gift)";
            }
            text.AppendLine(line);

            TutorialHandController tutorial = gm.tutorial;
            if (tutorial.tutorHand.activeSelf && tutorial.tutorialNumber < gm.targetCoordinates.GetLength(0))
            {
                text.AppendLine("tutorial hand: NextRing_1 -> Grid_" + gm.targetCoordinates[tutorial.tutorialNumber, 0]
                    + "_" + gm.targetCoordinates[tutorial.tutorialNumber, 1]);
            }

            if (gm.ringsOnBoard2D != null)
            {
                Board(text, gm.gridWidth, gm.gridHeigth, (x, y) =>
                {
                    RingObjectController ring = gm.ringsOnBoard2D[x, y];
                    return ring == null ? "." : RingName(ring.outerRingColor, ring.innerCircleColor);
                });
            }

            List<string> next = new List<string>();
            for (int i = 1; i < 4; i++)
            {
                GameObject ringObject = gm.nextRing[i];
                RingObjectController ring = ringObject == null ? null : ringObject.GetComponent<RingObjectController>();
                next.Add(ring == null ? "-" : RingName(ring.outerRingColor, ring.innerCircleColor));
            }
            text.AppendLine("next: " + string.Join(" | ", next));
        }

        MenuController menu = MenuController.instance;
        GameObject[] popups = {
            menu.popupPause, menu.popupSettings, menu.popupStore, menu.popupNotEnoughCoins, menu.popupSuccess,
            menu.popupFailure, menu.popupRestoreSuccess, menu.popupRestoreFailure, menu.popupUnlockGift,
            gm.popupDoubleCoins, gm.popupGameOver, gm.tutorial.tutorialsPage
        };
        foreach (GameObject popup in popups)
        {
            if (popup != null && popup.activeSelf)
            {
                text.AppendLine("popup " + popup.name + PopupTexts(popup, gm));
            }
        }
    }

    static string PopupTexts(GameObject popup, GameManager gm)
    {
        string texts = "";
        if (popup == gm.popupDoubleCoins)
        {
            texts += gm.doubleCoinAgainText.activeSelf ? ": double coins again?" : ": double coins?";
        }

        DisplayScore display = popup.GetComponent<DisplayScore>();
        if (display != null)
        {
            texts += "   score " + Text(display.currentScoreValue) + "   coins " + Text(display.currentCoinsValue);
            if (display.highScoreBadge.activeSelf)
            {
                texts += "   [high score]";
            }
            if (display.watchBestMatchButton.activeSelf)
            {
                texts += "   [watch best match]";
            }
        }

        return texts;
    }

    static void BestMatchScreen(StringBuilder text, BestmatchPlayer bp)
    {
        string line = "score " + Text(bp.scoreText) + "   best match: chain " + Text(bp.chainLengthText)
            + ", chain score " + Text(bp.chainScoreText);
        line += Bonus(bp.bonusScoreText, bp.bonusScoreAnimator);
        text.AppendLine(line);

        BM_CircularProgressBar box = bp.circularProgressBar;
        string boxState = box.giftBoxOnImage.activeSelf ? "ready" : (bp.giftOpened ? "opened" : "empty");
        line = "gift " + bp.giftScore + "/" + bp.giftTotal + "   box " + boxState;
        GameObject gift = GiftObject();
        if (gift != null)
        {
            line += "   gift " + gift.name;
        }
        text.AppendLine(line);

        if (bp.ringsOnBoard2D != null)
        {
            Board(text, bp.gridWidth, bp.gridHeigth, (x, y) =>
            {
                BM_RingObjectController ring = bp.ringsOnBoard2D[x, y];
                return ring == null ? "." : RingName(ring.outerRingColor, ring.innerCircleColor);
            });
        }

        if (bp.savedRing == null)
        {
            text.AppendLine("no match recorded");
        }
        else
        {
            Replay(text, bp);
        }

        BM_MenuController menu = BM_MenuController.instance;
        text.AppendLine(menu != null && menu.menuPopup.activeSelf
            ? "menu: PlayButton RestartButton LeaderboardsButton ShareButton"
            : "menu hidden (watching)");
    }

    /// <summary>
    /// The move to replay and the upcoming rings.
    /// </summary>
    static void Replay(StringBuilder text, BestmatchPlayer bp)
    {
        int[] move = bp.savedDroppedRing;
        string cell = "Grid_" + move[0] + "_" + move[1];
        if (bp.brushWillBeUsed)
        {
            text.AppendLine("replay: the brush paints " + cell + " " + ColorName(move[3]));
        }
        else
        {
            BM_RingObjectController replayed = RingIn(bp.nextRingTransform[0]);
            text.AppendLine("replay: " + RingName(move[3], move[2]) + " -> " + cell
                + (replayed != null && !replayed.isDropped ? "" : " (dropped)"));
        }

        List<string> next = new List<string>();
        for (int i = 1; i < 4; i++)
        {
            BM_RingObjectController ring = RingIn(bp.nextRingTransform[i]);
            next.Add(ring == null ? "-" : RingName(ring.outerRingColor, ring.innerCircleColor));
        }
        text.AppendLine("next: " + string.Join(" | ", next));
    }

    /// <summary>
    /// The chain bonus: bouncing while the chain goes on, then flying into the score (BonusPointsOut).
    /// </summary>
    static string Bonus(TextMeshPro text, Animator animator)
    {
        if (Text(text) == "" || animator == null || animator.playedState == null)
        {
            return "";
        }
        return "   bonus " + Text(text) + (animator.playedState == "BonusPointsOut" ? " (added to the score)" : "");
    }

    /// <summary>
    /// The 5x5 board, row 4 on top, each cell "." or the ring's colours.
    /// </summary>
    static void Board(StringBuilder text, int width, int height, Func<int, int, string> cell)
    {
        const int column = 14;
        StringBuilder line = new StringBuilder("    ");
        for (int x = 0; x < width; x++)
        {
            line.Append(x.ToString().PadRight(column));
        }
        text.AppendLine(line.ToString().TrimEnd());

        for (int y = height - 1; y >= 0; y--)
        {
            line = new StringBuilder(y + "   ");
            for (int x = 0; x < width; x++)
            {
                line.Append(cell(x, y).PadRight(column));
            }
            text.AppendLine(line.ToString().TrimEnd());
        }
    }

    static BM_RingObjectController RingIn(Transform slot)
    {
        return slot == null ? null : slot.GetComponentInChildren<BM_RingObjectController>();
    }

    /// <summary>
    /// The opened gift out of its box, if any.
    /// </summary>
    static GameObject GiftObject()
    {
        GameObject gift = GameObject.FindWithTag("BrushGift");
        return gift != null ? gift : GameObject.FindWithTag("HammerGift");
    }

    /// <summary>
    /// A ring's colours: "red", or "red/blue" when its inner circle is blue.
    /// </summary>
    static string RingName(int outer, int inner)
    {
        return inner == 0 ? ColorName(outer) : ColorName(outer) + "/" + ColorName(inner);
    }

    static string ColorName(int index)
    {
        return index >= 0 && index < Scenes.ColorNames.Length ? Scenes.ColorNames[index] : "colour" + index;
    }

    static string Text(TextMeshPro text)
    {
        return text == null || text.text == null ? "" : text.text;
    }

    static string Argument(string[] words, int index, string usage)
    {
        if (index >= words.Length)
        {
            throw new ArgumentException("usage: " + usage);
        }
        return words[index];
    }

    /// <summary>
    /// A live object on the screen by name; a clone may be named without its "(Clone)". In MainScene NextRing_1..3
    /// is the ring now in that slot (the game moves rings up the slots without renaming them).
    /// </summary>
    static GameObject FindShown(string name)
    {
        GameObject go = SlotRing(name);
        if (go == null)
        {
            go = Player.Find(name);
        }
        if (go == null)
        {
            go = Player.Find(name + "(Clone)");
        }
        if (go == null)
        {
            throw new ArgumentException("no object " + name);
        }
        if (!go.activeInHierarchy)
        {
            throw new ArgumentException(name + " is not shown");
        }
        return go;
    }

    static GameObject SlotRing(string name)
    {
        const string prefix = "NextRing_";
        int slot;
        if (GameManager.instance == null || !name.StartsWith(prefix)
            || !int.TryParse(name.Substring(prefix.Length), out slot) || slot < 1 || slot > 3)
        {
            return null;
        }
        return GameManager.instance.nextRing[slot];
    }

    static Vector3 TargetPoint(string target)
    {
        string[] xy = target.Split(',');
        float x;
        float y;
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            return new Vector3(x, y, 0f);
        }
        return Point(FindShown(target));
    }

    /// <summary>
    /// The object's x/y on the screen (z 0).
    /// </summary>
    static Vector3 Point(GameObject go)
    {
        Vector3 position = go.transform.position;
        return new Vector3(position.x, position.y, 0f);
    }
}
