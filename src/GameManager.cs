/*
 * Runs the ring-placing board game on a 5 by 5 grid. It lays out the screen frame and the grid
 * cells, then fills the board from a save file, a fixed tutorial layout or random placements, and
 * keeps three upcoming rings in slots 1 to 3. Each frame Update picks up a dropped or repainted
 * ring, registers it, marks lines of at least minMatch rings that share an outer color through
 * that ring's row or column, and starts the ExplodeMatches coroutine. That coroutine repeats
 * scoring rounds while new matches appear and raises OnMatch for each round. The lookingForMatches
 * flag holds back Update's post-match work (achievements, game over on a full board, periodic
 * saves) until the chain ends, while score also drives gift progress, coins and the best-chain
 * snapshots handed to SaveLoadManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using System.IO;
using System;
using TMPro;

/// <summary>
/// Single scene-wide game state plus UI references. Update consumes objectDropped and brushIsUsed
/// and clears each as soon as it sees it, so one raised flag triggers exactly one match pass.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; Awake destroys the whole game object of any later copy.
    /// </summary>
    public static GameManager instance = null;
    /// <summary>
    /// Raised once per match round inside ExplodeMatches, after that round's points are added and
    /// before the board is rescanned; the caller checks for null when nothing is subscribed.
    /// </summary>
    public static event MatchAction OnMatch;
    public delegate void MatchAction();
    public GameObject home;
    public GameObject upcomingRing;
    public int score;
    public int giftScore;
    /// <summary>
    /// Holds the last value computed by DetermineRandomnessRate and is rewritten on each call.
    /// </summary>
    int innerCircleAppearingRate;
    int innerCircleColorIndex;
    int outerRingColorIndex;
    public bool thereIsGift;
    public GiftBoxController giftBoxController;
    public int giftIndex;
    public bool giftOpened;

    /// <summary>
    /// Copied from GameController in Start; the layout and spawn methods read these, so they must
    /// not run before Start.
    /// </summary>
    Vector2 worldSize;
    double deviceAspectRatio;
    /// <summary>
    /// 0.5 on screens with an aspect ratio below 1.5, otherwise 1. It multiplies the sizes of the
    /// upcoming rings.
    /// </summary>
    float scaleFactor;

    public GameObject topBand;
    public SpriteRenderer topBandImage;
    public GameObject topBandWithAds;
    public SpriteRenderer topBandWithAdsImage;
    public GameObject bottomLeftCorner;
    public SpriteRenderer bottomLeftCornerImage;
    public GameObject bottomRightCorner;
    public SpriteRenderer bottomRightCornerImage;
    /// <summary>
    /// Indexed [x, y] and allocated in Start, so CreateGridCells has to run after Start.
    /// </summary>
    public GridManager[,] grids2D;
    public GameObject gridPrefab;
    public GameObject ringPrefab;
    public GameObject ringPrefabHD;
    GameObject gridCell;
    public Transform grid;
    /// <summary>
    /// Update treats the board as full when ringsOnBoard.Count reaches width times height, 25 with
    /// these defaults.
    /// </summary>
    public int gridWidth = 5;
    public int gridHeigth = 5;
    public float spaceBetweenRows = 0.1f;
    public float spaceBetweenColumns = 0.1f;
    GameObject ringObject;
    public Color[] colorArray;
    public bool paused;
    public bool gameEnded;

    /// <summary>
    /// The first three slots are assigned in the inspector and toggled together. Slot 3 is replaced
    /// by TurnOnColliders and TurnOffColliders with the collider found under upcomingRing, which is
    /// why the loops stop at Length - 1.
    /// </summary>
    public CircleCollider2D[] collidersToTurnoff = new CircleCollider2D[4];
    public bool objectDropped;
    public RingObjectController droppedRingObject;
    public bool brushIsUsed;
    public RingObjectController paintedRingObject;
    public bool lookingForMatches;
    public bool animationIsPlaying;
    public bool isMatched;
    /// <summary>
    /// Every placed ring in insertion order, used for rescans, match counts and snapshots;
    /// ringsOnBoard2D gives lookup by cell.
    /// </summary>
    public List<RingObjectController> ringsOnBoard;
    public RingObjectController[,] ringsOnBoard2D;
    public AudioClip matchMadeSound;
    public AudioClip gameOverSound;
    public AudioClip bonusSound;
    public AudioClip bonusAddSound;
    /// <summary>
    /// Number of the round ExplodeMatches is about to score. It is 1 at rest and set back to 1 when
    /// a chain ends, and it also picks the bonus and the score doubling.
    /// </summary>
    int matchRound = 1;
    /// <summary>
    /// Points for every drop, added before any match is scored.
    /// </summary>
    int fixedIncrement = 3;
    int matchMultiplier = 5;
    int bonusMultiplier = 5;
    int roundMultiplier = 2;

    /// <summary>
    /// Once the maximum score reaches this, DetermineRandomnessRate switches from the five-level
    /// schedule to the two-level one.
    /// </summary>
    int highScoreThreshold = 2000;
    int scoreLevelOne = 200;
    int scoreLevelTwo = 400;
    int scoreLevelThree = 600;
    int scoreLevelFour = 1000;

    /// <summary>
    /// Each row is an {inner, outer} color index pair used at randomness rate 3. No pair contains
    /// index 0, and inner never equals outer.
    /// </summary>
    int[,] initialControlledColorPairs = { { 2, 1 }, { 2, 3 }, { 2, 4 }, { 2, 5 } };
    /// <summary>
    /// Pairs for rate 4; the inner color is always 4 or 5.
    /// </summary>
    int[,] controlledColorPairs = { { 4, 1 }, { 4, 2 }, { 4, 3 }, { 4, 5 }, { 5, 1 }, { 5, 2 }, { 5, 3 }, { 5, 4 } };
    /// <summary>
    /// Pairs for rate 5; the inner color is 1, 2 or 3.
    /// </summary>
    int[,] lastControlledColorPairs = {
        { 2, 1 }, { 2, 3 }, { 2, 4 }, { 2, 5 },
        { 3, 1 }, { 3, 2 }, { 3, 4 }, { 3, 5 },
        { 1, 2 }, { 1, 3 }, { 1, 4 }, { 1, 5 } };

    int[] ringObjectColors = new int[2];

    /// <summary>
    /// Indexed by slot 1 to 3: slot 1 holds the ring the player can drag and slot 3 the newest.
    /// Index 0 is never written here.
    /// </summary>
    public GameObject[] nextRing = new GameObject[4];
    public Transform[] nextRingTransform = new Transform[4];

    public int minMatch = 3;

    public TextMeshPro scoreText;
    public TextMeshPro trashPriceText;
    public TextMeshPro coinCountText;
    public TextMeshPro maximumScoreText;
    public TextMeshPro currentCoinText;
    public UIDisplayController homeDisplay;

    public GameObject bonusScore;
    public Animator bonusScoreAnimator;
    public Animator scoreAnimator;
    public TextMeshPro bonusScoreText;
    public CircularProgressBar circularProgressBar;
    public TrashController trashController;

    /// <summary>
    /// These waits are cached so each chain round does not allocate a new wait object.
    /// </summary>
    WaitForSeconds delayBeforeExplodingMatches = new WaitForSeconds(0.1f);
    WaitForSeconds delayBetweenMatches = new WaitForSeconds(0.5f);
    WaitForSeconds delayBetweenBonusUpdates = new WaitForSeconds(0.5f);
    /// <summary>
    /// Bonus per chain round, indexed by matchRound. Rounds 0 and 1 give nothing, and any round
    /// from 14 on uses the last entry, 5000.
    /// </summary>
    int[] bonusList = { 0, 0, 25, 100, 250, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000 };


    public int currentCoinCount;
    public int totalCoinCount;
    public int maximumScore;
    public bool highScoreAchieved;
    /// <summary>
    /// Gift progress points needed before PrepareGift runs.
    /// </summary>
    public int giftTotal = 300;
    public int unlockGiftPrice = 500;
    /// <summary>
    /// Doubles after each purchase in UpdateCoinCount, so 250, 500, 1000 and so on.
    /// </summary>
    public int trashPrice = 250;
    public int numberOfFilledInCells = 3;
    /// <summary>
    /// Local z given to upcoming rings under their slot transforms.
    /// </summary>
    float posDepth = -1;

    public GameObject popupDoubleCoins;
    public GameObject popupGameOver;
    public GameObject transparentLayer;
    public GameObject doubleCoinText;
    public GameObject doubleCoinAgainText;
    public GameObject pauseButton;
    public SpriteRenderer pauseButtonSprite;
    public GameObject scoreContainer;
    public GameObject maximumScoreContainer;
    public GameObject coinCountContainer;

    public TutorialHandController tutorial;
    public bool exitingTutorial;
    /// <summary>
    /// Each row is {x, y, inner color, outer color}, the same layout LoadSavedRings reads from
    /// savedRing.
    /// </summary>
    public int[,] tutorialRing = {
        { 1, 4, 0, 2 },
        { 2, 4, 4, 2 },
        { 3, 4, 0, 4 },
        { 4, 4, 0, 4 },
        { 1, 1, 0, 1 },
        { 3, 1, 0, 1 }
    };
    /// <summary>
    /// Each row is {slot, inner color, outer color}. Column 0 is passed on as the slot, so rows 0
    /// to 2 fill slots 1, 2 and 3.
    /// </summary>
    public int[,] tutorialUpcomingRing = {
        { 1, 0, 1 },
        { 2, 5, 2 },
        { 3, 2, 5 },
    };

    /// <summary>
    /// Row n is the {x, y} cell that SetupTutorialColliders leaves open in tutorial step n.
    /// </summary>
    public int[,] targetCoordinates = { { 2, 1 }, { 0, 4 } };
    int lastScoreBeforeSaving;
    /// <summary>
    /// Update saves once score exceeds the last saved score by more than this. For example, after a
    /// save at 100 the next one happens at 351 or above.
    /// </summary>
    int deltaScoreForSaving = 250;
    /// <summary>
    /// savedUpcomingRing rows are indexed by slot, so row 0 is not read by LoadUpcomingRings.
    /// </summary>
    public int[,] savedRing;
    public int[,] savedUpcomingRing;

    /// <summary>
    /// Rounds in the last chain. ExplodeMatches sets it and CheckChainLength resets it to 0.
    /// </summary>
    int chainLength;
    public bool doubleCoins;
    public bool showAds = true;

    public bool achievementDoubleChainUnlocked;
    public bool achievementTripleChainUnlocked;
    public bool achievementQuadChainUnlocked;
    public bool achievementPentaChainUnlocked;
    public bool achievementChainMasterUnlocked;

    public bool achievementRookieUnlocked;
    public bool achievementStrategistUnlocked;
    public bool achievementRingMasterUnlocked;

    public MatchSetup bestMatchSetup = new MatchSetup();
    /// <summary>
    /// Session best chain length. Starting at 2 means a chain is only recorded when it has at least
    /// two rounds.
    /// </summary>
    public int bestMatchCount = 2;
    int bestMatchChainScore;
    public int allTimeBestMatchCount = 2;
    public int allTimeBestMatchChainScore;
    int scoreBeforeMatch;

    /// <summary>
    /// These fields form the snapshot WriteTempMatchSetup takes just before a drop's matches are
    /// resolved. WriteBestMatchSetup copies it into bestMatchSetup when the chain sets a record.
    /// </summary>
    public int tempMatchScore;
    public int tempMatchCoinCount;
    public int tempMatchMaximumScore;
    public bool tempMatchThereIsGift;
    public bool tempMatchGiftOpened;
    public int tempMatchGiftIndex;
    public int tempMatchGiftScore;
    public int tempMatchGiftTotal;
    public int tempMatchTrashPrice;
    public int[,] tempMatchSavedRing;
    public int[,] tempMatchSavedUpcomingRing;
    public bool tempMatchBrushWillBeUsed;
    public int tempMatchColorToPaint;
    /// <summary>
    /// Holds {x, y, inner, outer} of the ring whose placement or repaint started the chain.
    /// </summary>
    public int[] tempMatchDroppedRing = new int[4];

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Player info is loaded first so the coin, score and price texts set at the end of Start
        // show the loaded values.
        SaveLoadManager.GetPlayerInfo();
        SaveLoadManager.ClearBestMatchData();

        worldSize = GameController.instance.worldSize;
        deviceAspectRatio = GameController.instance.deviceAspectRatio;

        // The same 1.5 aspect threshold also selects the HD ring prefab in the spawn methods.
        if (GameController.instance.deviceAspectRatio < 1.5)
        {
            scaleFactor = 0.5f;
        }
        else
        {
            scaleFactor = 1.0f;
        }

        // The plain band is shown while the tutorial is unfinished or ads are off. Otherwise the
        // variant with room for ads is shown.
        if (!GameController.instance.tutorialCompleted || !showAds)
        {
            SetupTopBand();
        }
        else
        {
            SetupTopBandWithAds();
        }

        SetupBottomLeftCorner();
        SetupBottomRightCorner();
        SetupUI();

        // Only the three inspector colliders are disabled here; slot 3 is filled later by
        // TurnOnColliders or TurnOffColliders.
        for (int i = 0; i < (collidersToTurnoff.Length - 1); i++)
        {
            collidersToTurnoff[i].enabled = false;
        }

        coinCountText.text = totalCoinCount.ToString();
        maximumScoreText.text = maximumScore.ToString();
        scoreText.text = score.ToString();
        trashPriceText.text = trashPrice.ToString();

        // These arrays must exist before SetupBoard or SetupTutorialBoard creates cells and rings.
        grids2D = new GridManager[gridWidth, gridHeigth];
        ringsOnBoard2D = new RingObjectController[gridWidth, gridHeigth];
    }

    void Update()
    {
        if (GameController.instance.gameInProgress && !gameEnded)
        {
            // If the ring is dropped during regular gameplay.
            if (objectDropped)
            {
                objectDropped = false;

                // Baseline taken before the drop's fixed points, so the chain score recorded later
                // for a drop includes those 3 points.
                scoreBeforeMatch = score;
                UpdateScore(fixedIncrement);
                // Next-ring colors are chosen from the score that already includes the drop
                // points.
                UpdateNextRings();
                tempMatchBrushWillBeUsed = false;

                // The snapshot is taken before the dropped ring joins ringsOnBoard. Its board
                // therefore holds only the rings present before the drop, and the drop itself goes
                // to tempMatchDroppedRing.
                WriteTempMatchSetup();

                int xCoord = droppedRingObject.xCoord;
                int yCoord = droppedRingObject.yCoord;
                ringsOnBoard2D[xCoord, yCoord] = droppedRingObject;
                ringsOnBoard.Add(droppedRingObject);
                grids2D[xCoord, yCoord].ringWithin = droppedRingObject;
                // Neighbor links are kept in both directions: the new ring builds its own list,
                // then each neighbor is told about the new ring.
                droppedRingObject.CreateNeighborList();

                for (int j = 0; j < droppedRingObject.neighbors.Count; j++)
                {
                    RingObjectController neighbor = droppedRingObject.neighbors[j];
                    neighbor.AddNeighbor(droppedRingObject);
                }

                // Cell colliders are reopened before match checking; the save that closes the
                // tutorial waits until matches are resolved below.
                if (exitingTutorial)
                {
                    ExitTutorial();
                }

                CheckMatch(droppedRingObject);

                // This flag must be set before StartCoroutine. With no match the coroutine runs to
                // its end at once and clears the flag, so the post-match block below still runs
                // this frame. Setting it afterwards would leave it stuck at true.
                lookingForMatches = true;
                StartCoroutine(ExplodeMatches());
            }
            else if (brushIsUsed)
            {
                // The brush path adds no fixed points and takes no snapshot here.
                brushIsUsed = false;
                scoreBeforeMatch = score;

                CheckMatch(paintedRingObject);

                lookingForMatches = true;
                StartCoroutine(ExplodeMatches());
            }

            // After matches are exploded.
            if (!lookingForMatches)
            {
                if (exitingTutorial)
                {
                    SaveLoadManager.SetPlayerInfo();
                    SaveLoadManager.SaveGame();
                    exitingTutorial = false;
                }

                if (!achievementChainMasterUnlocked)
                {
                    CheckChainLength();
                }

                // The full-board test happens only after any chain has finished.
                if (ringsOnBoard.Count == (gridHeigth * gridWidth))
                {
                    // If there is a gift or free pass for one-last gift.
                    if (thereIsGift || giftBoxController.giftUnlockIsFree)
                    {
                        if (!giftBoxController.oneLastGift)
                        {
                            giftBoxController.oneLastGift = true;
                            giftBoxController.tutorHand.SetActive(true);
                        }
                    }
                    else
                    {
                        // gameEnded stops this Update work immediately. EndGame runs 0.5 s later,
                        // looked up by name through Invoke, so renaming it breaks the call.
                        gameEnded = true;
                        GameController.instance.gameInProgress = false;
                        TurnOffColliders();
                        Invoke("EndGame", 0.5f);
                    }
                }

                if (score - lastScoreBeforeSaving > deltaScoreForSaving)
                {
                    lastScoreBeforeSaving = score;
                    SaveLoadManager.SetPlayerInfo();
                    SaveLoadManager.SaveGame();
                }
            }
        }
    }


    /// <summary>
    /// Pins the band to the top edge with its centre half its height below the top. For example, a
    /// world 10 units tall and a band 1.2 tall give y = 5 - 0.6 = 4.4.
    /// </summary>
    public void SetupTopBand()
    {
        topBand.SetActive(true);
        topBandWithAds.SetActive(false);
        Vector3 dimensions = topBandImage.bounds.size;
        topBand.transform.position = new Vector3(0, (worldSize.y * 0.5f) - (dimensions.y * 0.5f), 0);
    }

    /// <summary>
    /// Same placement for the band variant with ad space; only one of the two bands is active.
    /// </summary>
    public void SetupTopBandWithAds()
    {
        topBand.SetActive(false);
        topBandWithAds.SetActive(true);
        Vector3 dimensions = topBandWithAdsImage.bounds.size;
        topBandWithAds.transform.position = new Vector3(0, (worldSize.y * 0.5f) - (dimensions.y * 0.5f), 0);
    }

    /// <summary>
    /// Lays out the HUD below the top band. It uses the plain band's height even when the ads band
    /// is shown, plus 40% of the pause button height as a gap. The pause button goes at the left,
    /// the coin and best-score containers at the right one above the other, and the score in the
    /// centre, all at z -0.5 so they sit in front of the board.
    /// </summary>
    public void SetupUI()
    {
        Vector3 topBandDimensions = topBandImage.bounds.size;
        Vector3 pauseButtonDimensions = pauseButtonSprite.bounds.size;
        float bandWithButtonHeihgt = topBandDimensions.y + pauseButtonDimensions.y * 0.4f;
        float spaceX = pauseButtonDimensions.x * 0.4f;
        pauseButton.transform.position = new Vector3(
            (-worldSize.x * 0.5f) + spaceX + pauseButtonDimensions.x * 0.5f,
            (worldSize.y * 0.5f) - bandWithButtonHeihgt - pauseButtonDimensions.y * 0.5f,
            -0.5f);

        coinCountContainer.transform.position = new Vector3(
            (worldSize.x * 0.5f) - spaceX - pauseButtonDimensions.x * 1.3f,
            (worldSize.y * 0.5f) - bandWithButtonHeihgt - pauseButtonDimensions.y * 0.4f,
            -0.5f);

        maximumScoreContainer.transform.position = new Vector3(
            (worldSize.x * 0.5f) - spaceX - pauseButtonDimensions.x * 1.3f,
            (worldSize.y * 0.5f) - bandWithButtonHeihgt - pauseButtonDimensions.y * 1.35f,
            -0.5f);

        scoreContainer.transform.position = new Vector3(
            0,
            (worldSize.y * 0.5f) - bandWithButtonHeihgt - pauseButtonDimensions.y * 0.75f,
            -0.5f);
    }

    /// <summary>
    /// Puts the corner sprite flush with the bottom-left screen corner by moving its centre half
    /// its size in from each edge.
    /// </summary>
    public void SetupBottomLeftCorner()
    {
        Vector3 dimension = bottomLeftCornerImage.bounds.size;
        bottomLeftCorner.transform.position = new Vector3(
            (-worldSize.x * 0.5f) + (dimension.x * 0.5f),
            (-worldSize.y * 0.5f) + (dimension.y * 0.5f),
            0);
    }

    /// <summary>
    /// Mirror of the bottom-left placement, flush with the bottom-right corner.
    /// </summary>
    public void SetupBottomRightCorner()
    {
        Vector3 dimension = bottomRightCornerImage.bounds.size;
        bottomRightCorner.transform.position = new Vector3(
            (worldSize.x * 0.5f) - (dimension.x * 0.5f),
            (-worldSize.y * 0.5f) + (dimension.y * 0.5f),
            0);
    }

    /// <summary>
    /// Builds the fixed tutorial board: six preset rings and three preset upcoming rings. Colliders
    /// are left off so the tutorial controller decides what can be touched.
    /// </summary>
    public void SetupTutorialBoard()
    {
        CreateGridCells();

        int lenTutorialRing = tutorialRing.GetLength(0);
        for (int i = 0; i < lenTutorialRing; i++)
        {
            int xPos = tutorialRing[i, 0];
            int yPos = tutorialRing[i, 1];
            int innerCircleColorIndex = tutorialRing[i, 2];
            int outerRingColorIndex = tutorialRing[i, 3];

            InstantiateRingObject(xPos, yPos, innerCircleColorIndex, outerRingColorIndex);
        }

        for (int i = 0; i < 3; i++)
        {
            InstantiateNextRing(
                tutorialUpcomingRing[i, 0],
                tutorialUpcomingRing[i, 1],
                tutorialUpcomingRing[i, 2]);
        }

        TurnOffColliders();
        tutorial.StartTutorial();
    }

    /// <summary>
    /// Starts a regular game board, either resumed from the save file or freshly randomized, then
    /// enables input.
    /// </summary>
    public void SetupBoard()
    {
        if (showAds)
        {
            // The banner request is delayed by 5 seconds through Invoke by method name.
            Invoke("CallBanner", 5);
        }

        CreateGridCells();

        // The save file's existence alone decides between resuming and starting fresh.
        if (File.Exists(Application.persistentDataPath + "/game.sav"))
        {
            SaveLoadManager.GetPlayerInfo();
            SaveLoadManager.LoadGame();
        }
        else
        {
            CreateRandomlyFilledInCells(numberOfFilledInCells);

            // Fills slots 1 to 3 in order, each with colors drawn from the current score.
            for (int i = 1; i <= 3; i++)
            {
                ringObjectColors = DetermineRingObjectColors(score, maximumScore, highScoreThreshold);

                innerCircleColorIndex = ringObjectColors[0];
                outerRingColorIndex = ringObjectColors[1];

                InstantiateNextRing(i, innerCircleColorIndex, outerRingColorIndex);

            }
        }

        TurnOnColliders();
    }

    void CallBanner()
    {
        AdManager.instance.RequestBanner();
    }

    /// <summary>
    /// Creates one cell per grid position and records each cell in grids2D with its coordinates.
    /// With 1-unit cells and 0.1 spacing, x runs -2.2, -1.1, 0, 1.1, 2.2, so the 5 by 5 grid is
    /// centred on zero. Column steps use spaceBetweenRows and row steps use spaceBetweenColumns.
    /// </summary>
    void CreateGridCells()
    {
        Vector3 initialPos = new Vector3(-2.2f, -2.2f, 0);

        for (int i = 0; i < gridHeigth; i++)
        {
            for (int j = 0; j < gridWidth; j++)
            {
                float x_pos = initialPos.x + j + spaceBetweenRows * j;
                float y_pos = initialPos.y + i + spaceBetweenColumns * i;
                gridCell = Instantiate(gridPrefab, new Vector3(x_pos, y_pos, 0),
                    Quaternion.identity) as GameObject;
                gridCell.name = "Grid_" + j + "_" + i;
                gridCell.transform.parent = grid;

                GridManager gs = gridCell.GetComponent<GridManager>();
                gs.xCoord = j;
                gs.yCoord = i;
                grids2D[j, i] = gs;
            }
        }

        // Moving the parent afterwards shifts every cell up by 3.5% of the world height, since the
        // cells kept their world positions when parented.
        grid.transform.position = new Vector3(0, worldSize.y * 0.035f, 0);
    }

    /// <summary>
    /// Places the given number of rings on random cells so that no two of them are orthogonally
    /// adjacent.
    /// </summary>
    void CreateRandomlyFilledInCells(int numberOfFilledInCells)
    {
        List<Vector2> freeGrids = new List<Vector2>();
        Vector2 filledInGrid;
        List<Vector2> neighborseOfFilledInGrid = new List<Vector2>();
        List<Vector2> filledInGrids = new List<Vector2>();
        int index;
        int xPos;
        int yPos;

        for (int i = 0; i < gridHeigth; i++)
        {
            for (int j = 0; j < gridWidth; j++)
            {
                freeGrids.Add(new Vector2(j, i));
            }
        }

        // Each pick removes the chosen cell and up to four neighbors from freeGrids, so at most 5
        // cells per pick. Three picks use at most 15 of 25 cells; the count must stay small enough
        // that freeGrids never runs empty before a pick.
        for (int i = 0; i < numberOfFilledInCells; i++)
        {
            index = UnityEngine.Random.Range(0, freeGrids.Count);
            filledInGrid = freeGrids[index];
            xPos = (int)filledInGrid.x;
            yPos = (int)filledInGrid.y;
            filledInGrids.Add(filledInGrid);
            freeGrids.Remove(filledInGrid);
            neighborseOfFilledInGrid.Clear();

            if (xPos - 1 >= 0)
            {
                neighborseOfFilledInGrid.Add(new Vector2(xPos - 1, yPos));
            }

            if (xPos + 1 < gridWidth)
            {
                neighborseOfFilledInGrid.Add(new Vector2(xPos + 1, yPos));
            }

            if (yPos - 1 >= 0)
            {
                neighborseOfFilledInGrid.Add(new Vector2(xPos, yPos - 1));
            }

            if (yPos + 1 < gridHeigth)
            {
                neighborseOfFilledInGrid.Add(new Vector2(xPos, yPos + 1));
            }

            for (int j = 0; j < neighborseOfFilledInGrid.Count; j++)
            {
                // Neighbors already taken out by an earlier pick are skipped by the Contains
                // check.
                if (freeGrids.Contains(neighborseOfFilledInGrid[j]))
                {
                    freeGrids.Remove(neighborseOfFilledInGrid[j]);
                }
            }
        }

        for (int i = 0; i < filledInGrids.Count; i++)
        {
            xPos = (int)filledInGrids[i].x;
            yPos = (int)filledInGrids[i].y;

            ringObjectColors = DetermineRingObjectColors(score, maximumScore, highScoreThreshold);
            innerCircleColorIndex = ringObjectColors[0];
            outerRingColorIndex = ringObjectColors[1];

            InstantiateRingObject(xPos, yPos, innerCircleColorIndex, outerRingColorIndex);
        }
    }

    /// <summary>
    /// Chooses {inner, outer} color indices for a new ring. The randomness rate r gives an r-in-10
    /// chance of the inner branch. For example, a score of 250 with a maximum below 2000 gives r =
    /// 4, so there is a 40% chance of a pair from controlledColorPairs and otherwise inner 0 with a
    /// random outer color.
    /// </summary>
    public int[] DetermineRingObjectColors(int score, int maximumScore, int highScoreThreshold)
    {
        int randomRate;
        bool innerCircleRandomStatement;
        int innerCircleColorIndex;
        int outerRingColorIndex;
        int[] colors = new int[2];

        int initialLength = initialControlledColorPairs.GetLength(0);
        int controlledLength = controlledColorPairs.GetLength(0);
        int controlledLengthLast = lastControlledColorPairs.GetLength(0);

        randomRate = DetermineRandomnessRate(score, maximumScore, highScoreThreshold);

        // Random.Range with integers excludes the upper bound, so this yields 0 to 9.
        int random = UnityEngine.Random.Range(0, 10);
        if (random < randomRate)
        {
            innerCircleRandomStatement = true;
        }
        else
        {
            innerCircleRandomStatement = false;
        }

        if (randomRate == 3)
        {
            if (innerCircleRandomStatement)
            {
                int rando = UnityEngine.Random.Range(0, initialLength);
                innerCircleColorIndex = initialControlledColorPairs[rando, 0];
                outerRingColorIndex = initialControlledColorPairs[rando, 1];
            }
            else
            {
                // In every non-inner branch the inner index is 0 and only the outer color is
                // random.
                innerCircleColorIndex = 0;
                outerRingColorIndex = OuterRingRandomColorIndex();
            }

        }
        else if (randomRate == 4)
        {
            if (innerCircleRandomStatement)
            {
                int rando = UnityEngine.Random.Range(0, controlledLength);
                innerCircleColorIndex = controlledColorPairs[rando, 0];
                outerRingColorIndex = controlledColorPairs[rando, 1];
            }
            else
            {
                innerCircleColorIndex = 0;
                outerRingColorIndex = OuterRingRandomColorIndex();
            }

        }
        else if (randomRate == 5)
        {
            if (innerCircleRandomStatement)
            {
                int rando = UnityEngine.Random.Range(0, controlledLengthLast);
                innerCircleColorIndex = lastControlledColorPairs[rando, 0];
                outerRingColorIndex = lastControlledColorPairs[rando, 1];
            }
            else
            {
                innerCircleColorIndex = 0;
                outerRingColorIndex = OuterRingRandomColorIndex();
            }
        }
        else
        {
            // Rates 6, 7 and 8 draw both colors independently from 1 upward, so inner and outer
            // can coincide.
            if (innerCircleRandomStatement)
            {
                innerCircleColorIndex = OuterRingRandomColorIndex();
                outerRingColorIndex = OuterRingRandomColorIndex();
            }
            else
            {
                innerCircleColorIndex = 0;
                outerRingColorIndex = OuterRingRandomColorIndex();
            }
        }

        colors[0] = innerCircleColorIndex;
        colors[1] = outerRingColorIndex;

        return colors;
    }

    /// <summary>
    /// Maps score to a rate from 3 to 8. While the high score is below the threshold: under 200
    /// gives 3, under 400 gives 4, under 600 gives 5, under 1000 gives 6, otherwise 7. Once the
    /// threshold is reached, under 200 gives 5 and anything else gives 8. For example, a high score
    /// of 2500 with a score of 300 gives 8.
    /// </summary>
    public int DetermineRandomnessRate(int score, int highScore, int highScoreThreshold)
    {
        if (highScore < highScoreThreshold)
        {
            if (score < scoreLevelOne)
            {
                innerCircleAppearingRate = 3;
            }
            else if (score < scoreLevelTwo)
            {
                innerCircleAppearingRate = 4;
            }
            else if (score < scoreLevelThree)
            {
                innerCircleAppearingRate = 5;
            }
            else if (score < scoreLevelFour)
            {
                innerCircleAppearingRate = 6;
            }
            else
            {
                innerCircleAppearingRate = 7;
            }
        }
        else
        {
            if (score < scoreLevelOne)
            {
                innerCircleAppearingRate = 5;
            }
            else
            {
                innerCircleAppearingRate = 8;
            }
        }

        return innerCircleAppearingRate;
    }

    /// <summary>
    /// Places a fixed ring on cell (xPos, yPos) and registers it in both board structures. Both
    /// color indices must be valid for colorArray.
    /// </summary>
    public void InstantiateRingObject(int xPos, int yPos, int innerCircleColorIndex, int outerRingColorIndex)
    {
        GridManager gs = grids2D[xPos, yPos];
        Vector3 ringPos = gs.transform.position;

        if (deviceAspectRatio < 1.5)
        {
            ringObject = Instantiate(ringPrefabHD, ringPos, Quaternion.identity) as GameObject;
        }
        else
        {
            ringObject = Instantiate(ringPrefab, ringPos, Quaternion.identity) as GameObject;
        }

        ringObject.transform.parent = gs.transform;
        ringObject.transform.localPosition = new Vector3(0, 0, -0.5f);
        // A placed ring is neither draggable nor clickable. The cell's own collider is turned off
        // too, so nothing else can be dropped there.
        ringObject.GetComponent<CircleCollider2D>().enabled = false;

        RingObjectController ro = ringObject.GetComponent<RingObjectController>();
        Drag rod = ringObject.GetComponent<Drag>();
        ro.enabled = true;
        rod.enabled = false;
        ro.isDropped = true;
        ro.xCoord = xPos;
        ro.yCoord = yPos;
        ro.gM = gs;

        ringsOnBoard2D[xPos, yPos] = ro;
        ringsOnBoard.Add(ro);
        gs.collider.enabled = false;
        gs.ringWithin = ro;

        ro.outerRingRend.color = colorArray[outerRingColorIndex];
        ro.outerRingColor = outerRingColorIndex;

        ro.innerCircleRend.color = colorArray[innerCircleColorIndex];
        ro.innerCircleColor = innerCircleColorIndex;

        // Links are made after the ring is registered and colored, and neighbors get a back link
        // just as in Update's drop path.
        ro.CreateNeighborList();

        for (int i = 0; i < ro.neighbors.Count; i++)
        {
            RingObjectController ron = ro.neighbors[i];
            ron.AddNeighbor(ro);
        }
    }

    /// <summary>
    /// The integer Range excludes the upper bound, so this returns 1 to colorArray.Length - 1 and
    /// never 0.
    /// </summary>
    public int OuterRingRandomColorIndex()
    {
        int colorIndex = UnityEngine.Random.Range(1, colorArray.Length);
        return colorIndex;
    }

    /// <summary>
    /// Returns 0 to colorArray.Length - 1, so index 0 is possible here.
    /// </summary>
    public int InnerCircleRandomColorIndex()
    {
        int colorIndex = UnityEngine.Random.Range(0, colorArray.Length);
        return colorIndex;
    }

    /// <summary>
    /// Spawns an upcoming ring in slot indexNo (1 to 3), colored and grown in from zero scale over
    /// 0.2 s.
    /// </summary>
    public void InstantiateNextRing(int indexNo, int innerCircleColorIndex, int outerRingColorIndex)
    {
        if (deviceAspectRatio < 1.5)
        {
            ringObject = Instantiate(ringPrefabHD, Vector3.zero, Quaternion.identity) as GameObject;
        }
        else
        {
            ringObject = Instantiate(ringPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        }

        ringObject.name = "NextRing_" + indexNo;
        ringObject.transform.parent = nextRingTransform[indexNo];
        ringObject.transform.localPosition = new Vector3(0, 0, posDepth);
        ringObject.transform.localScale = Vector3.zero;

        RingObjectController ro = ringObject.GetComponent<RingObjectController>();
        Drag rod = ringObject.GetComponent<Drag>();
        ro.enabled = true;
        // Only slot 1 gets its Drag component enabled here.
        if (indexNo == 1)
        {
            rod.enabled = true;
        }

        ro.outerRingRend.color = colorArray[outerRingColorIndex];
        ro.outerRingColor = outerRingColorIndex;

        ro.innerCircleRend.color = colorArray[innerCircleColorIndex];
        ro.innerCircleColor = innerCircleColorIndex;

        // Slot 1 grows to full scaleFactor size and the others to half. With scaleFactor 0.5, slot
        // 1 ends at 0.5 and slots 2 and 3 at 0.25.
        Vector3 newScale = scaleFactor * 0.5f * Vector3.one;
        if (indexNo == 1)
        {
            newScale = scaleFactor * 1f * Vector3.one;
        }

        StartCoroutine(ShowNextRing(ringObject, newScale, 0.2f));

        nextRing[indexNo] = ringObject;
    }

    /// <summary>
    /// Advances the queue after a drop: slot 2 moves to 1 and becomes draggable at full size, slot
    /// 3 moves to 2, and a new ring fills slot 3. The old slot 1 reference is overwritten, not
    /// destroyed.
    /// </summary>
    public void UpdateNextRings()
    {
        nextRing[1] = nextRing[2];
        nextRing[1].GetComponent<Drag>().enabled = true;
        nextRing[1].transform.parent = nextRingTransform[1];
        StartCoroutine(ShowNextRing(nextRing[1], scaleFactor * 1f * Vector3.one, 0.1f));
        // Reparenting happens before the move so MoveNextRing's final local snap lands on the new
        // slot.
        StartCoroutine(MoveNextRing(nextRing[1], nextRingTransform[1].position, 0.1f));

        nextRing[2] = nextRing[3];
        nextRing[2].transform.parent = nextRingTransform[2];
        StartCoroutine(MoveNextRing(nextRing[2], nextRingTransform[2].position, 0.1f));

        ringObjectColors = DetermineRingObjectColors(score, maximumScore, highScoreThreshold);

        innerCircleColorIndex = ringObjectColors[0];
        outerRingColorIndex = ringObjectColors[1];

        InstantiateNextRing(3, innerCircleColorIndex, outerRingColorIndex);
    }

    /// <summary>
    /// Scales linearly over the given time. The last loop frame stops short of t = 1, so the final
    /// assignment sets the exact target; a zero time skips the loop.
    /// </summary>
    IEnumerator ShowNextRing(GameObject ring, Vector3 newScale, float time)
    {
        float elapsedTime = 0;
        Vector3 startingScale = ring.transform.localScale;

        while (elapsedTime < time)
        {
            ring.transform.localScale = Vector3.Lerp(startingScale, newScale, (elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        ring.transform.localScale = newScale;
    }

    /// <summary>
    /// Lerps the world position, then snaps to (0, 0, posDepth) local to the current parent, so the
    /// ring ends exactly on its slot with the intended depth.
    /// </summary>
    IEnumerator MoveNextRing(GameObject ring, Vector3 newPosition, float time)
    {
        float elapsedTime = 0;
        Vector3 startingPos = ring.transform.position;

        while (elapsedTime < time)
        {
            ring.transform.position = Vector3.Lerp(startingPos, newPosition, (elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        ring.transform.localPosition = new Vector3(0, 0, posDepth);
    }

    /// <summary>
    /// Flags the rings in r's row and column that form a same-color line of at least minMatch.
    /// </summary>
    public void CheckMatch(RingObjectController r)
    {
        List<RingObjectController> matchList = new List<RingObjectController>();

        ConstructMatchList(r.outerRingColor, r, r.xCoord, r.yCoord, ref matchList);
        FixMatchList(r, matchList);
    }

    /// <summary>
    /// Walks neighbor links from a ring, collecting rings with the given outer color. Null rings,
    /// other colors and rings already listed stop the walk, and the list check also stops cycles
    /// through two-way neighbor links.
    /// </summary>
    public void ConstructMatchList(int color, RingObjectController ringObject,
        int xCoord, int yCoord, ref List<RingObjectController> matchedList)
    {

        if (ringObject == null)
        {
            return;
        }

        if (ringObject.outerRingColor != color)
        {
            return;
        }

        if (matchedList.Contains(ringObject))
        {
            return;
        }

        // Only rings in the origin's column or row are kept and walked on. With origin (2,2), a
        // same-color ring at (1,3) is neither added nor used as a stepping stone.
        if (ringObject.xCoord == xCoord || ringObject.yCoord == yCoord)
        {
            matchedList.Add(ringObject);

            for (int i = 0; i < ringObject.neighbors.Count; i++)
            {
                ConstructMatchList(color, ringObject.neighbors[i], xCoord, yCoord, ref matchedList);
            }
        }
    }

    /// <summary>
    /// Splits the collected rings into those sharing the origin's x and those sharing its y; the
    /// origin is in both. For example, with red rings at origin (2,2), (2,3), (2,4) and (1,2), the
    /// shared-x group has 3 and is flagged, while the shared-y group has 2 and is not, so (1,2)
    /// stays unflagged.
    /// </summary>
    public void FixMatchList(RingObjectController ringObject, List<RingObjectController> listToFix)
    {
        List<RingObjectController> matchListVertical = new List<RingObjectController>();
        List<RingObjectController> matchListHorizontal = new List<RingObjectController>();

        for (int i = 0; i < listToFix.Count; i++)
        {
            // The list named horizontal gathers rings with the same x, and the one named vertical
            // those with the same y.
            if (listToFix[i].xCoord == ringObject.xCoord)
            {
                matchListHorizontal.Add(listToFix[i]);
            }

            if (listToFix[i].yCoord == ringObject.yCoord)
            {
                matchListVertical.Add(listToFix[i]);
            }
        }

        // Flags are only ever set to true here. The manager-wide isMatched is what makes
        // ExplodeMatches run another round.
        if (matchListVertical.Count >= minMatch)
        {
            isMatched = true;

            for (int i = 0; i < matchListVertical.Count; i++)
            {
                matchListVertical[i].isMatched = true;
            }
        }

        if (matchListHorizontal.Count >= minMatch)
        {
            isMatched = true;

            for (int i = 0; i < matchListHorizontal.Count; i++)
            {
                matchListHorizontal[i].isMatched = true;
            }
        }
    }

    /// <summary>
    /// Resolves a chain: one round per pass while isMatched is raised, then the final bonus,
    /// best-chain bookkeeping and release of lookingForMatches.
    /// </summary>
    IEnumerator ExplodeMatches()
    {

        int bonusAmount = 0;

        while (isMatched)
        {
            isMatched = false;

            yield return delayBeforeExplodingMatches;
            SoundManager.instance.PlayMatchSound(matchMadeSound);

            // Points are computed from the rings currently flagged, using the round number for the
            // doubling.
            int scoreIncrement = CalculateScoreIncrement();
            UpdateScore(scoreIncrement);

            if (OnMatch != null)
            {
                OnMatch();
            }

            int bonusCount = bonusList.Length;

            // Bonuses start in round 2, for example 25 in round 2 and 100 in round 3. bonusAmount
            // keeps only the latest round's value and is not summed.
            if (matchRound > 1 && matchRound < bonusCount)
            {
                bonusAmount = bonusList[matchRound];
                bonusScoreText.text = "+ " + bonusAmount;
                bonusScoreAnimator.Play("BonusPointsBounce");
                SoundManager.instance.PlayBonusSound(bonusSound);
            }
            else if (matchRound >= bonusCount)
            {
                bonusAmount = bonusList[bonusCount - 1];
                bonusScoreText.text = "+ " + bonusAmount;
                bonusScoreAnimator.Play("BonusPointsBounce");
                SoundManager.instance.PlayBonusSound(bonusSound);
            }

            matchRound++;

            // Every ring is rechecked so that lines formed after OnMatch raise isMatched again and
            // extend the chain.
            for (int i = 0; i < ringsOnBoard.Count; i++)
            {
                CheckMatch(ringsOnBoard[i]);
            }

            yield return delayBetweenMatches;
        }

        // After n rounds matchRound is n + 1, so the bonus is paid only when there were at least
        // two rounds. For example, three rounds add bonusList[3] = 100 once.
        if (matchRound > 2)
        {
            yield return delayBetweenBonusUpdates;
            SoundManager.instance.PlayBonusSound(bonusAddSound);
            bonusScoreAnimator.Play("BonusPointsOut");
            UpdateScore(bonusAmount);
            scoreAnimator.Play("ScoreBounce");
        }

        // Chain score is everything gained since scoreBeforeMatch, including drop points and the
        // bonus.
        chainLength = matchRound - 1;

        // A longer chain, or an equal one with a higher chain score, replaces the all-time record.
        // The all-time record also becomes the session best, and both are saved.
        if (chainLength > allTimeBestMatchCount)
        {
            allTimeBestMatchCount = chainLength;
            allTimeBestMatchChainScore = score - scoreBeforeMatch;
            bestMatchCount = allTimeBestMatchCount;
            bestMatchChainScore = allTimeBestMatchChainScore;
            bestMatchSetup.matchChainScore = allTimeBestMatchChainScore;
            WriteBestMatchSetup();

            SaveLoadManager.SetPlayerInfo();
            SaveLoadManager.SaveAllTimeBestMatchSetup();
            SaveLoadManager.SaveBestMatchSetup();
        }
        else if (chainLength == allTimeBestMatchCount)
        {
            if ((score - scoreBeforeMatch) > allTimeBestMatchChainScore)
            {
                allTimeBestMatchCount = chainLength;
                allTimeBestMatchChainScore = score - scoreBeforeMatch;
                bestMatchCount = allTimeBestMatchCount;
                bestMatchChainScore = allTimeBestMatchChainScore;
                bestMatchSetup.matchChainScore = allTimeBestMatchChainScore;
                WriteBestMatchSetup();

                SaveLoadManager.SetPlayerInfo();
                SaveLoadManager.SaveAllTimeBestMatchSetup();
                SaveLoadManager.SaveBestMatchSetup();
            }
        }
        else if (chainLength > bestMatchCount)
        {
            bestMatchCount = chainLength;
            bestMatchChainScore = score - scoreBeforeMatch;
            bestMatchSetup.matchChainScore = bestMatchChainScore;
            WriteBestMatchSetup();

            SaveLoadManager.SaveBestMatchSetup();
        }
        else if (chainLength == bestMatchCount)
        {
            if ((score - scoreBeforeMatch) > bestMatchChainScore)
            {
                bestMatchCount = chainLength;
                bestMatchChainScore = score - scoreBeforeMatch;
                bestMatchSetup.matchChainScore = bestMatchChainScore;
                WriteBestMatchSetup();

                SaveLoadManager.SaveBestMatchSetup();
            }
        }

        // Resetting these values ends the chain and lets Update's post-match block run.
        matchRound = 1;
        lookingForMatches = false;
    }

    /// <summary>
    /// Each threshold is tested separately, so a four-round chain unlocks double, triple and quad
    /// in a single call.
    /// </summary>
    void CheckChainLength()
    {
        if (!achievementDoubleChainUnlocked && chainLength >= 2)
        {
            achievementDoubleChainUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_DOUBLE_CHAIN");
        }

        if (!achievementTripleChainUnlocked && chainLength >= 3)
        {
            achievementTripleChainUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_TRIPLE_CHAIN");
        }

        if (!achievementQuadChainUnlocked && chainLength >= 4)
        {
            achievementQuadChainUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_QUAD_CHAIN");
        }

        if (!achievementPentaChainUnlocked && chainLength >= 5)
        {
            achievementPentaChainUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_PENTA_CHAIN");
        }

        if (!achievementChainMasterUnlocked && chainLength >= 6)
        {
            achievementChainMasterUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_CHAIN_MASTER");
        }

        // Reset to 0 so later frames without a new chain cannot unlock anything.
        chainLength = 0;
    }

    /// <summary>
    /// Points = (5·m + 5·(m−3)²)·2^(round−1), where m is the number of flagged rings. For example,
    /// m = 4 in round 2 gives (20 + 5)·2 = 50, and m = 3 in round 1 gives 15.
    /// </summary>
    public int CalculateScoreIncrement()
    {
        int matchCount = FindMatchCount();
        int calculatedScore = matchMultiplier * matchCount +
            bonusMultiplier * (int)Mathf.Pow(matchCount - minMatch, 2);
        calculatedScore = calculatedScore * (int)Mathf.Pow(roundMultiplier, matchRound - 1);

        return calculatedScore;
    }

    /// <summary>
    /// Counts every ring on the board whose match flag is set.
    /// </summary>
    public int FindMatchCount()
    {
        int count = 0;

        for (int i = 0; i < ringsOnBoard.Count; i++)
        {
            if (ringsOnBoard[i].isMatched)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Adds points, refreshes the score text and forwards the same increment to gift progress.
    /// </summary>
    public void UpdateScore(int increment)
    {
        score = score + increment;
        scoreText.text = score.ToString();
        UpdateGiftPercentage(increment);

        // The achievement checks form an else-if chain, so at most one unlocks per call. A jump
        // from 900 to 2600 unlocks only Rookie; Strategist waits for a later call.
        if (!achievementRookieUnlocked && score >= 1000)
        {
            achievementRookieUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_ROOKIE");
        }
        else if (!achievementStrategistUnlocked && score >= 2500)
        {
            achievementStrategistUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_STRATEGIST");
        }
        else if (!achievementRingMasterUnlocked && score >= 5000)
        {
            achievementRingMasterUnlocked = true;
            GameServicesManager.instance.UnlockAchievement("ACHIEVEMENT_ID_RING_MASTER");
        }
    }

    /// <summary>
    /// Progress accumulates only while no gift is waiting. For example, 290 + 15 reaches 305, which
    /// is at least 300, so PrepareGift runs and the 5 extra points are discarded.
    /// </summary>
    public void UpdateGiftPercentage(int increment)
    {
        if (!thereIsGift)
        {
            giftScore = giftScore + increment;

            if (giftScore < giftTotal)
            {
                circularProgressBar.UpdateProgressBar();
            }
            else
            {
                PrepareGift();
            }
        }
    }

    /// <summary>
    /// Resets progress to 0 and marks a gift pending, which pauses accumulation in
    /// UpdateGiftPercentage.
    /// </summary>
    public void PrepareGift()
    {
        circularProgressBar.CompleteProgress();
        thereIsGift = true;
        giftScore = 0;
        giftBoxController.ActivateGiftBox();
    }

    /// <summary>
    /// Charges the current trash price and saves before the price doubles for the next use.
    /// </summary>
    public void UpdateCoinCount()
    {
        totalCoinCount = totalCoinCount - trashPrice;

        SaveLoadManager.SetPlayerInfo();
        SaveLoadManager.SaveGame();
        UpdateCoinCountText();

        trashPrice = trashPrice * 2;
        UpdateTrashPriceText();
    }

    public void UpdateCoinCountText()
    {
        coinCountText.text = totalCoinCount.ToString();
    }

    public void UpdateTrashPriceText()
    {
        trashPriceText.text = trashPrice.ToString();
    }

    /// <summary>
    /// Earned coins are 9% of the score rounded down; a score of 1234 gives 111. With doubleCoins
    /// set, 222 is added to the total while currentCoinCount stays 111.
    /// </summary>
    public void CalculateCoins()
    {
        currentCoinCount = (int)Mathf.Floor(score * 0.09f);

        if (doubleCoins)
        {
            totalCoinCount = totalCoinCount + 2 * currentCoinCount;
        }
        else
        {
            totalCoinCount = totalCoinCount + currentCoinCount;
        }
    }

    /// <summary>
    /// Pays out the earned coins again, then doubles currentCoinCount. For example, with 111 earned
    /// and doubleCoins off, the total gains another 111 and currentCoinCount becomes 222.
    /// </summary>
    public void DoubleCoins()
    {
        if (doubleCoins)
        {
            totalCoinCount = totalCoinCount + 2 * currentCoinCount;
        }
        else
        {
            totalCoinCount = totalCoinCount + currentCoinCount;
        }

        currentCoinCount = 2 * currentCoinCount;

        SaveLoadManager.SetPlayerInfo();
        SaveLoadManager.SaveGame();
    }

    /// <summary>
    /// Only a strictly higher score counts as a new maximum and is posted to the leaderboard.
    /// </summary>
    public void CalculateMaximumScore()
    {
        if (score > maximumScore)
        {
            maximumScore = score;
            highScoreAchieved = true;
            GameServicesManager.instance.PostScoreToLeaderBoard(score);
        }
    }

    /// <summary>
    /// Finishes a game: coins and maximum score are settled, the saved board is cleared, and a
    /// popup is shown.
    /// </summary>
    public void EndGame()
    {
        if (!GameController.instance.firstGame && showAds)
        {
            AdManager.instance.DestroyBanner();
        }

        SoundManager.instance.musicSource.Stop();
        SoundManager.instance.PlayMatchSound(gameOverSound);

        CalculateCoins();

        CalculateMaximumScore();
        GameController.instance.firstGame = false;
        SaveLoadManager.SetPlayerInfo();
        SaveLoadManager.ClearGameData();

        if (doubleCoins)
        {
            doubleCoinText.SetActive(false);
            doubleCoinAgainText.SetActive(true);
        }

        // The double-coins popup appears only when a rewarded video is ready; only the plain
        // game-over path restarts the music.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            transparentLayer.SetActive(true);
            popupDoubleCoins.SetActive(true);
            GameController.instance.gameIsPaused = true;
            MenuController.instance.currentPopup = "DoubleCoins";
        }
        else
        {
            transparentLayer.SetActive(true);
            popupGameOver.SetActive(true);
            GameController.instance.gameIsPaused = true;
            MenuController.instance.currentPopup = "GameOver";
            SoundManager.instance.musicSource.Play();
        }

        // Dragging and the fixed colliders are disabled so the finished board cannot be played.
        nextRing[1].GetComponent<Drag>().enabled = false;
        TurnOffColliders();
    }

    /// <summary>
    /// Saves whenever the app is sent to the background, whether or not a game is running.
    /// </summary>
    void OnApplicationPause(bool pauseState)
    {
        paused = pauseState;

        if (paused)
        {
            AdManager.instance.RemoveAds();

            SaveLoadManager.SetPlayerInfo();
            SaveLoadManager.SaveGame();
        }
    }

    /// <summary>
    /// Saves on quit only while a game is in progress.
    /// </summary>
    void OnApplicationQuit()
    {
        if (GameController.instance.gameInProgress)
        {
            AdManager.instance.RemoveAds();

            SaveLoadManager.SetPlayerInfo();
            SaveLoadManager.SaveGame();
        }
    }

    /// <summary>
    /// Rebuilds a resumed game; savedRing, savedUpcomingRing and the score fields must already be
    /// filled when this runs.
    /// </summary>
    public void LoadSavedGame()
    {
        LoadSavedRings();
        LoadUpcomingRings();
        LoadUIElements();
        LoadGift();
    }

    /// <summary>
    /// Places the saved rings, then rechecks all of them so that any lines in the saved layout
    /// resolve as a chain at once.
    /// </summary>
    public void LoadSavedRings()
    {
        int lenSaved = savedRing.GetLength(0);

        for (int i = 0; i < lenSaved; i++)
        {
            int xPos = savedRing[i, 0];
            int yPos = savedRing[i, 1];
            int innerCircleColorIndex = savedRing[i, 2];
            int outerRingColorIndex = savedRing[i, 3];

            InstantiateRingObject(xPos, yPos, innerCircleColorIndex, outerRingColorIndex);
        }

        for (int i = 0; i < ringsOnBoard.Count; i++)
        {
            CheckMatch(ringsOnBoard[i]);
        }

        StartCoroutine(ExplodeMatches());
    }

    /// <summary>
    /// Reads rows 1 to 3, matching the slot-indexed layout that WriteTempMatchSetup produces, and
    /// passes column 0 on as the slot.
    /// </summary>
    public void LoadUpcomingRings()
    {
        for (int i = 1; i < 4; i++)
        {
            InstantiateNextRing(
                savedUpcomingRing[i, 0],
                savedUpcomingRing[i, 1],
                savedUpcomingRing[i, 2]);
        }
    }

    public void LoadUIElements()
    {
        scoreText.text = score.ToString();
        trashPriceText.text = trashPrice.ToString();
    }

    /// <summary>
    /// Restores one of three gift states: still filling the bar, gift waiting unopened, or gift
    /// already opened with its saved index.
    /// </summary>
    public void LoadGift()
    {
        if (!thereIsGift)
        {
            circularProgressBar.UpdateProgressBar();
        }
        else
        {
            if (!giftOpened)
            {
                giftBoxController.ActivateGiftBox();
            }
            else
            {
                circularProgressBar.ResetProgressBar();
                giftBoxController.OpenGiftBox(giftIndex);
            }
        }
    }

    /// <summary>
    /// Enables the three fixed colliders and, when present, the collider under upcomingRing. That
    /// collider is looked up on each call because the ring there changes.
    /// </summary>
    public void TurnOnColliders()
    {
        for (int i = 0; i < (collidersToTurnoff.Length - 1); i++)
        {
            collidersToTurnoff[i].enabled = true;
        }

        CircleCollider2D col = upcomingRing.GetComponentInChildren<CircleCollider2D>();
        collidersToTurnoff[3] = col;

        if (col != null)
        {
            col.enabled = true;
        }
    }

    /// <summary>
    /// Mirror of TurnOnColliders; a missing child collider is skipped.
    /// </summary>
    public void TurnOffColliders()
    {
        for (int i = 0; i < (collidersToTurnoff.Length - 1); i++)
        {
            collidersToTurnoff[i].enabled = false;
        }

        CircleCollider2D col = upcomingRing.GetComponentInChildren<CircleCollider2D>();
        collidersToTurnoff[3] = col;

        if (col != null)
        {
            col.enabled = false;
        }
    }

    /// <summary>
    /// Leaves only the target cell of the given tutorial step accepting drops. tutorialNumber must
    /// be 0 or 1, the row count of targetCoordinates.
    /// </summary>
    public void SetupTutorialColliders(int tutorialNumber)
    {
        int xPos = targetCoordinates[tutorialNumber, 0];
        int yPos = targetCoordinates[tutorialNumber, 1];

        for (int i = 0; i < gridHeigth; i++)
        {
            for (int j = 0; j < gridWidth; j++)
            {
                if (j == xPos && i == yPos)
                {
                    grids2D[j, i].collider.enabled = true;
                }
                else
                {
                    grids2D[j, i].collider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the grid to normal play: empty cells accept drops, occupied cells do not, the fixed
    /// colliders come back and the game is unpaused.
    /// </summary>
    public void ExitTutorial()
    {
        for (int i = 0; i < gridHeigth; i++)
        {
            for (int j = 0; j < gridWidth; j++)
            {
                if (grids2D[j, i].ringWithin == null)
                {
                    grids2D[j, i].collider.enabled = true;
                }
                else
                {
                    grids2D[j, i].collider.enabled = false;
                }
            }
        }

        for (int i = 0; i < (collidersToTurnoff.Length - 1); i++)
        {
            collidersToTurnoff[i].enabled = true;
        }

        GameController.instance.gameIsPaused = false;
    }

    /// <summary>
    /// Adds 5000 coins, refreshes both the in-game and home coin texts, and saves.
    /// </summary>
    public void LoadSmallCoinPack()
    {
        totalCoinCount = totalCoinCount + 5000;
        UpdateCoinCountText();
        homeDisplay.UpdateCoinCountText();
        SaveLoadManager.SetPlayerInfo();
        SaveLoadManager.SaveGame();
    }

    /// <summary>
    /// Same as the small pack with 35000 coins.
    /// </summary>
    public void LoadLargeCoinPack()
    {
        totalCoinCount = totalCoinCount + 35000;
        UpdateCoinCountText();
        homeDisplay.UpdateCoinCountText();
        SaveLoadManager.SetPlayerInfo();
        SaveLoadManager.SaveGame();
    }

    /// <summary>
    /// Captures the pre-match state that WriteBestMatchSetup may promote to the best chain setup.
    /// </summary>
    public void WriteTempMatchSetup()
    {
        tempMatchScore = score;
        tempMatchCoinCount = totalCoinCount;
        tempMatchMaximumScore = maximumScore;
        tempMatchThereIsGift = thereIsGift;
        tempMatchGiftOpened = giftOpened;

        // The gift index is copied only while a gift exists; otherwise the previous snapshot's
        // index stays.
        if (tempMatchThereIsGift)
        {
            tempMatchGiftIndex = giftIndex;
            tempMatchGiftScore = 0;
        }
        else
        {
            tempMatchGiftScore = giftScore;
        }

        tempMatchTrashPrice = trashPrice;

        // Sized from ringsOnBoard at call time. From Update this is before the dropped ring is
        // added.
        tempMatchSavedRing = new int[ringsOnBoard.Count, 4];
        for (int i = 0; i < ringsOnBoard.Count; i++)
        {
            tempMatchSavedRing[i, 0] = ringsOnBoard[i].xCoord;
            tempMatchSavedRing[i, 1] = ringsOnBoard[i].yCoord;
            tempMatchSavedRing[i, 2] = ringsOnBoard[i].innerCircleColor;
            tempMatchSavedRing[i, 3] = ringsOnBoard[i].outerRingColor;
        }

        // Rows 1 to 3 mirror the upcoming slots and row 0 is left as zeros. It is read after
        // UpdateNextRings, so it holds the already advanced queue.
        tempMatchSavedUpcomingRing = new int[4, 3];
        for (int i = 1; i < 4; i++)
        {
            RingObjectController ron = nextRing[i].GetComponent<RingObjectController>();
            tempMatchSavedUpcomingRing[i, 0] = i;
            tempMatchSavedUpcomingRing[i, 1] = ron.innerCircleColor;
            tempMatchSavedUpcomingRing[i, 2] = ron.outerRingColor;
        }

        // For a brush use, the painted ring is recorded with tempMatchColorToPaint as its outer
        // color; otherwise the dropped ring is recorded as placed.
        if (tempMatchBrushWillBeUsed)
        {
            tempMatchDroppedRing[0] = paintedRingObject.xCoord;
            tempMatchDroppedRing[1] = paintedRingObject.yCoord;
            tempMatchDroppedRing[2] = paintedRingObject.innerCircleColor;
            tempMatchDroppedRing[3] = tempMatchColorToPaint;
        }
        else
        {
            tempMatchDroppedRing[0] = droppedRingObject.xCoord;
            tempMatchDroppedRing[1] = droppedRingObject.yCoord;
            tempMatchDroppedRing[2] = droppedRingObject.innerCircleColor;
            tempMatchDroppedRing[3] = droppedRingObject.outerRingColor;
        }
    }

    /// <summary>
    /// Copies the snapshot into bestMatchSetup using new arrays, so later snapshots do not change
    /// the stored record.
    /// </summary>
    void WriteBestMatchSetup()
    {
        bestMatchSetup.matchScore = tempMatchScore;
        bestMatchSetup.matchThereIsGift = tempMatchThereIsGift;
        bestMatchSetup.matchGiftOpened = tempMatchGiftOpened;
        bestMatchSetup.matchGiftIndex = tempMatchGiftIndex;
        bestMatchSetup.matchGiftScore = tempMatchGiftScore;
        bestMatchSetup.matchTrashPrice = tempMatchTrashPrice;
        bestMatchSetup.matchBrushWillBeUsed = tempMatchBrushWillBeUsed;
        bestMatchSetup.matchChainLength = bestMatchCount;

        bestMatchSetup.matchSavedRing = new int[tempMatchSavedRing.GetLength(0), 4];
        for (int i = 0; i < tempMatchSavedRing.GetLength(0); i++)
        {
            bestMatchSetup.matchSavedRing[i, 0] = tempMatchSavedRing[i, 0];
            bestMatchSetup.matchSavedRing[i, 1] = tempMatchSavedRing[i, 1];
            bestMatchSetup.matchSavedRing[i, 2] = tempMatchSavedRing[i, 2];
            bestMatchSetup.matchSavedRing[i, 3] = tempMatchSavedRing[i, 3];
        }

        bestMatchSetup.matchSavedUpcomingRing = new int[4, 3];
        for (int i = 1; i < 4; i++)
        {
            bestMatchSetup.matchSavedUpcomingRing[i, 0] = i;
            bestMatchSetup.matchSavedUpcomingRing[i, 1] = tempMatchSavedUpcomingRing[i, 1];
            bestMatchSetup.matchSavedUpcomingRing[i, 2] = tempMatchSavedUpcomingRing[i, 2];
        }

        for (int i = 0; i < 4; i++)
        {
            bestMatchSetup.matchDroppedRing[i] = tempMatchDroppedRing[i];
        }
    }
}
