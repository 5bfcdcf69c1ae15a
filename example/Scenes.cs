using System;
using System.Reflection;
using UnityEngine;
using TMPro;
using Object = UnityEngine.Object;

/// <summary>
/// The game's two scenes, built in code as Unity would load them from the scene files: only the objects,
/// prefabs, tags and fields that the scripts read. Art, sounds and texts are blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>colorArray of both scenes: white (no inner circle) first, then the five ring colours.</summary>
    public static readonly Color[] Colors = {
        new Color(1f, 1f, 1f, 1f),
        new Color(0.9f, 0.2f, 0.2f, 1f),
        new Color(0.2f, 0.8f, 0.3f, 1f),
        new Color(0.2f, 0.4f, 0.9f, 1f),
        new Color(1f, 0.85f, 0.2f, 1f),
        new Color(0.6f, 0.3f, 0.8f, 1f)
    };

    /// <summary>Names of the colours of Colors, for the screen text.</summary>
    public static readonly string[] ColorNames = { "white", "red", "green", "blue", "yellow", "purple" };

    // Layout in world units (the camera shows 10 high; a phone is 5.625 wide, a tablet 7.5).
    // The game puts the 5x5 cells at x, y in [-2.2, 2.2] and moves the grid up by 0.35: cells span y -2.35 .. 3.05.
    const float SlotY = -3.5f;
    const float GiftBoxX = 1.6f;
    const float GiftBoxY = 3.6f;
    const float PopupZ = -5f;

    /// <summary>
    /// Registers the builders of MainScene and BestMatchScene with the engine.
    /// </summary>
    public static void Register()
    {
        Player.RegisterScene("MainScene", BuildMainScene);
        Player.RegisterScene("BestMatchScene", BuildBestMatchScene);
    }

    /// <summary>
    /// MainScene: home screen, board, next rings, trash can, gift box, tutorial, popups and the managers.
    /// </summary>
    public static void BuildMainScene()
    {
        MakeCamera();

        // GameManager's object comes before GameController's: GameController.Awake reads GameManager.instance.
        GameObject managerObject = new GameObject("GameManager");
        GameManager gm = managerObject.AddComponent<GameManager>();

        // Home screen.
        gm.home = Obj("Home", 0, 0, -3);
        gm.homeDisplay = gm.home.AddComponent<UIDisplayController>();
        Blanks(gm.homeDisplay);

        // Board and prefabs.
        gm.grid = Obj("Grid", 0, 0).transform;
        gm.gridPrefab = GridCellPrefab();
        gm.ringPrefab = RingPrefab("Ring", 1f);
        gm.ringPrefabHD = RingPrefab("RingHD", 0.5f);
        gm.colorArray = (Color[])Colors.Clone();

        // Next-ring slots below the board: slot 1 holds the ring to drag, 2 and 3 the upcoming ones.
        gm.nextRingTransform = new Transform[4];
        gm.nextRingTransform[1] = Obj("NextRingSlot_1", 0f, SlotY).transform;
        gm.nextRingTransform[2] = Obj("NextRingSlot_2", 1.3f, SlotY).transform;
        gm.nextRingTransform[3] = Obj("NextRingSlot_3", 2.0f, SlotY).transform;
        gm.upcomingRing = gm.nextRingTransform[1].gameObject;

        // Trash can left of the next ring.
        GameObject trashCan = Obj("TrashCan", -1.6f, SlotY);
        trashCan.tag = "TrashCan";
        gm.trashController = trashCan.AddComponent<TrashController>();
        trashCan.AddComponent<Animator>();
        Child(trashCan, "RingBreakFX").AddComponent<ParticleSystem>();
        CircleCollider2D trashCollider = trashCan.AddComponent<CircleCollider2D>();
        trashCollider.radius = 0.6f;

        // Gift box and its progress ring above the board.
        GameObject progressRing = Obj("ProgressRing", GiftBoxX, GiftBoxY);
        CircularProgressBar progressBar = progressRing.AddComponent<CircularProgressBar>();
        progressBar.leftRingOff = Child(progressRing, "LeftRingOff");
        progressBar.rightRingOff = Child(progressRing, "RightRingOff");
        gm.circularProgressBar = progressBar;

        GameObject giftBox = Obj("GiftBox", GiftBoxX, GiftBoxY);
        GiftBoxController giftBoxController = giftBox.AddComponent<GiftBoxController>();
        giftBoxController.giftBoxOnImage = Child(giftBox, "GiftBoxOn");
        giftBoxController.giftBoxOnImage.SetActive(false);
        giftBoxController.giftBoxOffImage = Child(giftBox, "GiftBoxOff");
        giftBoxController.tutorHand = Child(giftBox, "GiftTutorHand", 0, 0, -2);
        giftBoxController.tutorHand.SetActive(false);
        giftBoxController.giftPrefabs = GiftPrefabs(1f);
        giftBoxController.giftPrefabsHD = GiftPrefabs(0.5f);
        Blanks(giftBoxController);
        CircleCollider2D giftBoxCollider = giftBox.AddComponent<CircleCollider2D>();
        giftBoxCollider.radius = 0.4f;
        gm.giftBoxController = giftBoxController;

        // Top band, corners, pause button and the score containers (GameManager places them on the screen).
        gm.topBand = Obj("TopBand", 0, 0);
        gm.topBandImage = Sprite(gm.topBand, 8f, 0.5f);
        gm.topBandWithAds = Obj("TopBandWithAds", 0, 0);
        gm.topBandWithAdsImage = Sprite(gm.topBandWithAds, 8f, 0.9f);
        gm.bottomLeftCorner = Obj("BottomLeftCorner", 0, 0);
        gm.bottomLeftCornerImage = Sprite(gm.bottomLeftCorner, 1f, 1f);
        gm.bottomRightCorner = Obj("BottomRightCorner", 0, 0);
        gm.bottomRightCornerImage = Sprite(gm.bottomRightCorner, 1f, 1f);
        gm.pauseButton = Obj("PauseButton", 0, 0);
        gm.pauseButtonSprite = Sprite(gm.pauseButton, 0.6f, 0.6f);
        CircleCollider2D pauseCollider = gm.pauseButton.AddComponent<CircleCollider2D>();
        pauseCollider.radius = 0.3f;
        gm.scoreContainer = Obj("ScoreContainer", 0, 0);
        gm.maximumScoreContainer = Obj("MaximumScoreContainer", 0, 0);
        gm.coinCountContainer = Obj("CoinCountContainer", 0, 0);

        // [3] is the next ring's collider: GameManager fills it.
        gm.collidersToTurnoff = new CircleCollider2D[4];
        gm.collidersToTurnoff[0] = trashCollider;
        gm.collidersToTurnoff[1] = giftBoxCollider;
        gm.collidersToTurnoff[2] = pauseCollider;

        // Tutorial hand and the tutorials page of the settings.
        GameObject tutorial = Obj("Tutorial", 0, 0);
        gm.tutorial = tutorial.AddComponent<TutorialHandController>();
        gm.tutorial.tutorHand = Child(tutorial, "TutorHand");
        gm.tutorial.tutorHand.SetActive(false);
        gm.tutorial.tutorialsPage = Popup("TutorialsPage");

        // Popups of the game's end.
        gm.transparentLayer = TransparentLayer();
        gm.popupDoubleCoins = ScorePopup("PopupDoubleCoins");
        gm.doubleCoinText = Child(gm.popupDoubleCoins, "DoubleCoinText");
        gm.doubleCoinAgainText = Child(gm.popupDoubleCoins, "DoubleCoinAgainText");
        gm.doubleCoinAgainText.SetActive(false);
        gm.popupGameOver = ScorePopup("PopupGameOver");

        // Texts, animators and sounds.
        Blanks(gm, "currentCoinText");

        // Menu and its popups.
        GameObject menuObject = new GameObject("MenuController");
        MenuController menu = menuObject.AddComponent<MenuController>();
        menu.popupPause = Popup("PopupPause");
        menu.popupSettings = Popup("PopupSettings");
        menu.popupStore = Popup("PopupStore");
        menu.popupNotEnoughCoins = Popup("PopupNotEnoughCoins");
        menu.popupSuccess = Popup("PopupSuccess");
        menu.popupFailure = Popup("PopupFailure");
        menu.popupRestoreSuccess = Popup("PopupRestoreSuccess");
        menu.popupRestoreFailure = Popup("PopupRestoreFailure");
        menu.popupUnlockGift = Popup("PopupUnlockGift");
        Blanks(menu);

        KeptManagers();
    }

    /// <summary>
    /// BestMatchScene: the replay of the best match, its menu, and the managers kept across scenes.
    /// </summary>
    public static void BuildBestMatchScene()
    {
        MakeCamera();

        GameObject playerObject = new GameObject("BestmatchPlayer");
        BestmatchPlayer bp = playerObject.AddComponent<BestmatchPlayer>();
        bp.grid = Obj("Grid", 0, 0).transform;
        bp.gridPrefab = BMGridCellPrefab();
        bp.ringPrefab = BMRingPrefab("Ring", 1f);
        bp.ringPrefabHD = BMRingPrefab("RingHD", 0.5f);
        bp.colorArray = (Color[])Colors.Clone();

        // [0] holds the ring whose drop is replayed, [1..3] the upcoming rings.
        bp.nextRingTransform = new Transform[4];
        bp.nextRingTransform[0] = Obj("NextRingSlot_0", -1.5f, SlotY).transform;
        bp.nextRingTransform[1] = Obj("NextRingSlot_1", 0f, SlotY).transform;
        bp.nextRingTransform[2] = Obj("NextRingSlot_2", 1.3f, SlotY).transform;
        bp.nextRingTransform[3] = Obj("NextRingSlot_3", 2.0f, SlotY).transform;

        // Gift box and progress ring: [0] the hammer, [k] a brush (the replay paints the recorded colour).
        GameObject giftBox = Obj("GiftBox", GiftBoxX, GiftBoxY);
        BM_CircularProgressBar progressBar = giftBox.AddComponent<BM_CircularProgressBar>();
        progressBar.leftRingOff = Child(giftBox, "LeftRingOff");
        progressBar.rightRingOff = Child(giftBox, "RightRingOff");
        progressBar.giftBoxOnImage = Child(giftBox, "GiftBoxOn");
        progressBar.giftBoxOnImage.SetActive(false);
        progressBar.giftBoxOffImage = Child(giftBox, "GiftBoxOff");
        GameObject brush = BMGiftPrefab("Brush", "BrushGift", 1f);
        GameObject brushHD = BMGiftPrefab("BrushHD", "BrushGift", 0.5f);
        progressBar.giftPrefabs = new GameObject[Colors.Length];
        progressBar.giftPrefabsHD = new GameObject[Colors.Length];
        progressBar.giftPrefabs[0] = BMGiftPrefab("Hammer", "HammerGift", 1f);
        progressBar.giftPrefabsHD[0] = BMGiftPrefab("HammerHD", "HammerGift", 0.5f);
        for (int i = 1; i < Colors.Length; i++)
        {
            progressBar.giftPrefabs[i] = brush;
            progressBar.giftPrefabsHD[i] = brushHD;
        }
        Blanks(progressBar);
        bp.circularProgressBar = progressBar;

        Blanks(bp);

        // Menu: the popup with its buttons, over a layer that keeps touches from the board.
        GameObject menuObject = new GameObject("BM_MenuController");
        BM_MenuController menu = menuObject.AddComponent<BM_MenuController>();
        menu.transparentLayer = TransparentLayer();
        menu.transparentLayer.SetActive(true);
        menu.menuPopup = Obj("MenuPopup", 0, 0, PopupZ - 1);
        MenuButton(menu.menuPopup, "PlayButton", "Play", 1.2f);
        MenuButton(menu.menuPopup, "RestartButton", "RestartGame", 0.2f);
        MenuButton(menu.menuPopup, "LeaderboardsButton", "ConnectToLeaderBoards", -0.8f);
        MenuButton(menu.menuPopup, "ShareButton", "ShareVideo", -1.8f);
        Blanks(menu);

        KeptManagers();
    }

    /// <summary>
    /// GameController, SoundManager, AdManager and GameServicesManager: kept across scenes, the copies
    /// in a scene loaded again destroy themselves.
    /// </summary>
    static void KeptManagers()
    {
        new GameObject("GameController").AddComponent<GameController>();

        GameObject soundObject = new GameObject("SoundManager");
        SoundManager sound = soundObject.AddComponent<SoundManager>();
        sound.efxSource = soundObject.AddComponent<AudioSource>();
        sound.efxSource2 = soundObject.AddComponent<AudioSource>();
        sound.musicSource = soundObject.AddComponent<AudioSource>();
        sound.musicSource.clip = new AudioClip { name = "music" };
        sound.matchSoundSource = soundObject.AddComponent<AudioSource>();
        sound.bonusSoundSource = soundObject.AddComponent<AudioSource>();

        new GameObject("AdManager").AddComponent<AdManager>();
        new GameObject("GameServicesManager").AddComponent<GameServicesManager>();
    }

    static void MakeCamera()
    {
        GameObject cameraObject = Obj("Main Camera", 0, 0, -10);
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographicSize = 5;
    }

    /// <summary>
    /// Grid cell of MainScene: GridManager, a 1x1 trigger tagged GridCell, highlighter and animation children.
    /// </summary>
    static GameObject GridCellPrefab()
    {
        GameObject cell = new GameObject("GridCell");
        cell.tag = "GridCell";
        BoxCollider2D box = cell.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1, 1);
        GridManager cellManager = cell.AddComponent<GridManager>();
        cellManager.collider = box;
        cellManager.highlighter = Child(cell, "Highlighter");
        cellManager.highlighter.SetActive(false);

        GameObject paint = Child(cell, "PaintAnimation", 0, 0, -1);
        cellManager.paintAnimator = paint.AddComponent<Animator>();
        cellManager.paintAnimationRenderer = paint.AddComponent<SpriteRenderer>();
        paint.SetActive(false);

        GameObject inner = Child(cell, "InnerCircleAnimation", 0, 0, -1);
        cellManager.innerCircleAnimator = inner.AddComponent<Animator>();
        cellManager.innerCircleRenderer = Child(inner, "InnerCircle").AddComponent<SpriteRenderer>();
        cellManager.outerRingRenderer = Child(inner, "OuterRing").AddComponent<SpriteRenderer>();
        inner.SetActive(false);

        Blanks(cellManager);
        return Player.MakePrefab(cell);
    }

    /// <summary>
    /// Ring of MainScene. The HD ring (tablets) is drawn at twice the size and scaled by half.
    /// </summary>
    static GameObject RingPrefab(string name, float scale)
    {
        GameObject ring = new GameObject(name);
        ring.tag = "RingObject";
        ring.transform.localScale = scale * Vector3.one;
        RingObjectController controller = ring.AddComponent<RingObjectController>();
        controller.ringCollider = ring.AddComponent<CircleCollider2D>();
        controller.ringCollider.radius = 0.45f / scale;
        controller.outerRingRend = Sprite(Child(ring, "OuterRing"), 0.9f / scale, 0.9f / scale);
        controller.innerCircleRend = Sprite(Child(ring, "InnerCircle", 0, 0, -0.1f), 0.5f / scale, 0.5f / scale);
        controller.drag = ring.AddComponent<Drag>();
        controller.drag.ringObject = controller;
        controller.drag.enabled = false;
        Blanks(controller, "highlighterAnimator");
        return Player.MakePrefab(ring);
    }

    /// <summary>
    /// Gifts of MainScene: [0] the hammer, [k] the brush painting colour k.
    /// </summary>
    static GameObject[] GiftPrefabs(float scale)
    {
        string hd = scale < 1f ? "HD" : "";
        GameObject[] gifts = new GameObject[Colors.Length];
        gifts[0] = GiftPrefab("Hammer" + hd, "HammerGift", scale);
        for (int i = 1; i < Colors.Length; i++)
        {
            gifts[i] = GiftPrefab("Brush_" + ColorNames[i] + hd, "BrushGift", scale);
        }
        return gifts;
    }

    static GameObject GiftPrefab(string name, string tag, float scale)
    {
        GameObject gift = new GameObject(name);
        gift.tag = tag;
        gift.transform.localScale = scale * Vector3.one;
        CircleCollider2D giftCollider = gift.AddComponent<CircleCollider2D>();
        giftCollider.radius = 0.4f / scale;
        GiftController controller = gift.AddComponent<GiftController>();
        Drag drag = gift.AddComponent<Drag>();
        drag.giftObject = controller;
        return Player.MakePrefab(gift);
    }

    /// <summary>
    /// Grid cell of BestMatchScene.
    /// </summary>
    static GameObject BMGridCellPrefab()
    {
        GameObject cell = new GameObject("GridCell");
        BoxCollider2D box = cell.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1, 1);
        BM_GridManager cellManager = cell.AddComponent<BM_GridManager>();
        cellManager.collider = box;

        GameObject paint = Child(cell, "PaintAnimation", 0, 0, -1);
        cellManager.paintAnimator = paint.AddComponent<Animator>();
        cellManager.paintAnimationRenderer = paint.AddComponent<SpriteRenderer>();
        paint.SetActive(false);

        GameObject inner = Child(cell, "InnerCircleAnimation", 0, 0, -1);
        cellManager.innerCircleAnimator = inner.AddComponent<Animator>();
        cellManager.innerCircleRenderer = Child(inner, "InnerCircle").AddComponent<SpriteRenderer>();
        cellManager.outerRingRenderer = Child(inner, "OuterRing").AddComponent<SpriteRenderer>();
        inner.SetActive(false);

        Blanks(cellManager, "breakFX", "matchGlowFX", "highlighterAnimator", "ringBreakClip");
        return Player.MakePrefab(cell);
    }

    static GameObject BMRingPrefab(string name, float scale)
    {
        GameObject ring = new GameObject(name);
        ring.transform.localScale = scale * Vector3.one;
        BM_RingObjectController controller = ring.AddComponent<BM_RingObjectController>();
        controller.ringCollider = ring.AddComponent<CircleCollider2D>();
        controller.ringCollider.radius = 0.45f / scale;
        controller.outerRingRend = Sprite(Child(ring, "OuterRing"), 0.9f / scale, 0.9f / scale);
        controller.innerCircleRend = Sprite(Child(ring, "InnerCircle", 0, 0, -0.1f), 0.5f / scale, 0.5f / scale);
        Blanks(controller);
        return Player.MakePrefab(ring);
    }

    static GameObject BMGiftPrefab(string name, string tag, float scale)
    {
        GameObject gift = new GameObject(name);
        gift.tag = tag;
        gift.transform.localScale = scale * Vector3.one;
        return Player.MakePrefab(gift);
    }

    /// <summary>
    /// A button of the best-match menu: BM_Button calling BM_MenuController's method when tapped.
    /// </summary>
    static void MenuButton(GameObject popup, string name, string methodName, float y)
    {
        GameObject buttonObject = Child(popup, name, 0, y, 0);
        BM_Button button = buttonObject.AddComponent<BM_Button>();
        button.methodName = methodName;
        button.buttonObject = buttonObject;
        BoxCollider2D box = buttonObject.AddComponent<BoxCollider2D>();
        box.size = new Vector2(2.4f, 0.8f);
    }

    /// <summary>
    /// An inactive popup in front of the board.
    /// </summary>
    static GameObject Popup(string name)
    {
        GameObject popup = Obj(name, 0, 0, PopupZ);
        popup.SetActive(false);
        return popup;
    }

    /// <summary>
    /// A popup of the game's end showing the score with a DisplayScore.
    /// </summary>
    static GameObject ScorePopup(string name)
    {
        GameObject popup = Obj(name, 0, 0, PopupZ);
        DisplayScore display = popup.AddComponent<DisplayScore>();
        display.currentScoreValue = Child(popup, "ScoreValue").AddComponent<TextMeshPro>();
        display.coinCountContainer = Child(popup, "CoinCount");
        display.currentCoinsValue = Child(display.coinCountContainer, "CoinsValue").AddComponent<TextMeshPro>();
        display.coinIcon = Sprite(Child(display.coinCountContainer, "CoinIcon"), 0.5f, 0.5f);
        display.highScoreBadge = Child(popup, "HighScoreBadge");
        display.highScoreBadge.SetActive(false);
        display.watchBestMatchButton = Child(popup, "WatchBestMatchButton");
        display.watchBestMatchButton.SetActive(false);
        Blanks(display);
        popup.SetActive(false);
        return popup;
    }

    /// <summary>
    /// The dimmed layer behind a popup: covers the screen so that touches don't reach the board.
    /// </summary>
    static GameObject TransparentLayer()
    {
        GameObject layer = Obj("TransparentLayer", 0, 0, PopupZ + 1);
        BoxCollider2D box = layer.AddComponent<BoxCollider2D>();
        box.size = new Vector2(20, 20);
        layer.SetActive(false);
        return layer;
    }

    static SpriteRenderer Sprite(GameObject go, float width, float height)
    {
        SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
        sprite.size = new Vector2(width, height);
        return sprite;
    }

    static GameObject Obj(string name, float x, float y, float z = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.position = new Vector3(x, y, z);
        return go;
    }

    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>
    /// Placeholders for art, sounds and texts: each unset public field of the component of type SpriteRenderer,
    /// Animator, ParticleSystem or TextMeshPro gets a blank child carrying that component, and each unset
    /// AudioClip field a clip named after the field. Fields named in skip are left alone (the scripts don't read them).
    /// </summary>
    static readonly MethodInfo addComponent = typeof(GameObject).GetMethod("AddComponent");

    static void Blanks(Component component, params string[] skip)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            if (Array.IndexOf(skip, field.Name) >= 0 || field.GetValue(component) as Object != null)
            {
                continue;
            }

            if (type == typeof(AudioClip))
            {
                field.SetValue(component, new AudioClip { name = field.Name });
            }
            else if (type == typeof(SpriteRenderer) || type == typeof(Animator)
                || type == typeof(ParticleSystem) || type == typeof(TextMeshPro))
            {
                GameObject blank = Child(component.gameObject, field.Name);
                field.SetValue(component, addComponent.MakeGenericMethod(type).Invoke(blank, null));
            }
        }
    }
}
