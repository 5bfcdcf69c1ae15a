/*
 * Replays one recorded move of a saved best match on a 5 by 5 board. Start builds the grid cells
 * and has SaveLoadManager load a saved setup from this game or the all-time record, and
 * LoadBestMatchSetup rebuilds the board, upcoming rings, texts and gift state before staging the
 * move. When the public flags objectDropped or brushIsUsed are set, Update registers the ring,
 * runs CheckMatch and starts ExplodeMatches. That coroutine scores rounds while isMatched stays
 * set, rechecking every ring in ringsOnBoard, then adds the chain bonus and shows the menu again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;

public class BestmatchPlayer : MonoBehaviour
{
    /// <summary>
    /// Singleton.
    /// </summary>
    public static BestmatchPlayer instance = null;

    /// <summary>
    /// Raised when the matched rings explode.
    /// </summary>
    public static event MatchAction OnMatch;
    public delegate void MatchAction();

    /// <summary>
    /// Is the match being replayed?
    /// </summary>
    public bool watchMatch;

    // Recorded state of the game before the match.
    public int score;
    /// <summary>
    /// Points needed to fill the gift bar; giftScore counts up toward it and goes back to 0 once it
    /// is reached.
    /// </summary>
    public int giftTotal = 300;
    public int giftScore;
    public bool thereIsGift;
    public bool giftOpened;
    public int giftIndex;
    public int trashPrice;
    public bool brushWillBeUsed;
    public int matchChainLength;
    public int matchChainScore;
    /// <summary>
    /// One row per ring on the board, read as x, y, inner color index, outer color index.
    /// </summary>
    public int[,] savedRing;
    /// <summary>
    /// Only rows 1 to 3 are read; column 0 is passed as the slot index, columns 1 and 2 as the
    /// inner and outer color indices.
    /// </summary>
    public int[,] savedUpcomingRing;
    /// <summary>
    /// Entries 0 and 1 are the cell used when the brush is replayed; entries 2 and 3 are the inner
    /// and outer colors used when a ring is dropped.
    /// </summary>
    public int[] savedDroppedRing = new int[4];

    // Board.
    public BM_GridManager[,] grids2D;
    public GameObject gridPrefab;
    public GameObject ringPrefab;
    public GameObject ringPrefabHD;
    GameObject gridCell;
    public Transform grid;
    /// <summary>
    /// The board arrays are sized from these values in Start, so they must be set before Start
    /// runs.
    /// </summary>
    public int gridWidth = 5;
    public int gridHeigth = 5;
    /// <summary>
    /// Added to the x step of each column in CreateGridCells, while spaceBetweenColumns is added to
    /// the y step of each row.
    /// </summary>
    public float spaceBetweenRows = 0.1f;
    public float spaceBetweenColumns = 0.1f;
    GameObject ringObject;
    public Color[] colorArray;
    public List<BM_RingObjectController> ringsOnBoard = new List<BM_RingObjectController>();
    public BM_RingObjectController[,] ringsOnBoard2D;

    /// <summary>
    /// Slots of the rings beside the board: [0] the ring whose drop is replayed, [1..3] the upcoming rings.
    /// </summary>
    public Transform[] nextRingTransform = new Transform[4];
    GameObject[] nextRing = new GameObject[4];
    /// <summary>
    /// Local z given to every ring placed in a side slot.
    /// </summary>
    float posDepth = -1;

    Vector2 worldSize;
    double deviceAspectRatio;
    /// <summary>
    /// Set to 0.5 on screens with an aspect ratio under 1.5 and to 1 otherwise; it scales the side
    /// rings.
    /// </summary>
    float scaleFactor;

    // Replay of the move.
    public bool objectDropped;
    public BM_RingObjectController droppedRingObject;
    public bool brushIsUsed;
    public BM_RingObjectController paintedRingObject;
    /// <summary>
    /// Set by FixMatchList when a line of at least minMatch rings is found; it keeps the
    /// ExplodeMatches loop running.
    /// </summary>
    bool isMatched;
    int minMatch = 3;

    // Score.
    public TextMeshPro scoreText;
    public TextMeshPro chainLengthText;
    public TextMeshPro chainScoreText;
    public TextMeshPro bonusScoreText;
    public Animator bonusScoreAnimator;
    public Animator scoreAnimator;
    public AudioClip matchMadeSound;
    public AudioClip bonusSound;
    public AudioClip bonusAddSound;
    public BM_CircularProgressBar circularProgressBar;

    /// <summary>
    /// 1-based round number within the current chain; it doubles the score of each later round and
    /// picks the bonus.
    /// </summary>
    int matchRound = 1;
    int matchMultiplier = 5;
    int bonusMultiplier = 5;
    int roundMultiplier = 2;
    WaitForSeconds delayBeforeExplodingMatches = new WaitForSeconds(0.1f);
    WaitForSeconds delayBetweenMatches = new WaitForSeconds(0.5f);
    WaitForSeconds delayBetweenBonusUpdates = new WaitForSeconds(0.5f);
    /// <summary>
    /// Indexed by matchRound. Entries 0 and 1 are never read because round 1 earns no bonus, and
    /// rounds past the end use the last entry, 5000. For example, round 3 shows a bonus of 100.
    /// </summary>
    int[] bonusList = { 0, 0, 25, 100, 250, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000 };

    /// <summary>
    /// Keeps the first instance; any later copy destroys its own GameObject.
    /// </summary>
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
        worldSize = GameController.GetWorldSize();
        deviceAspectRatio = DeviceAspectRatio();

        // The same ratio test picks the HD prefab wherever rings are created.
        if (deviceAspectRatio < 1.5)
        {
            scaleFactor = 0.5f;
        }
        else
        {
            scaleFactor = 1.0f;
        }

        grids2D = new BM_GridManager[gridWidth, gridHeigth];
        ringsOnBoard2D = new BM_RingObjectController[gridWidth, gridHeigth];

        // Must run before the setup loads, because InstantiateRingObject takes each ring's
        // position from grids2D.
        CreateGridCells();

        // This game's best match if there is one, else the all-time best.
        if (File.Exists(Application.persistentDataPath + "/bestMatch.sav"))
        {
            SaveLoadManager.LoadBestMatchSetup();
        }
        else
        {
            SaveLoadManager.LoadAllTimeBestMatchSetup();
        }

        // Coming back to watch again: start at once.
        if (PlayerPrefs.GetInt("WatchMatch") == 1)
        {
            RemovePopupMenu();
            watchMatch = true;
        }
    }

    /// <summary>
    /// Only one branch runs per frame, and its flag is cleared first so the move is handled exactly
    /// once.
    /// </summary>
    void Update()
    {
        // The replayed ring is dropped into its cell.
        if (objectDropped)
        {
            objectDropped = false;

            int xCoord = droppedRingObject.xCoord;
            int yCoord = droppedRingObject.yCoord;
            ringsOnBoard2D[xCoord, yCoord] = droppedRingObject;
            ringsOnBoard.Add(droppedRingObject);
            grids2D[xCoord, yCoord].ringWithin = droppedRingObject;
            // The filled cell's collider is turned off, the same as for rings restored from the
            // save.
            grids2D[xCoord, yCoord].collider.enabled = false;
            droppedRingObject.CreateNeighborList();

            // Links are made both ways: the new ring builds its own list, then each listed
            // neighbor gets the new ring added, so a later search starting from either ring can
            // reach the other.
            for (int j = 0; j < droppedRingObject.neighbors.Count; j++)
            {
                BM_RingObjectController neighbor = droppedRingObject.neighbors[j];
                neighbor.AddNeighbor(droppedRingObject);
            }

            CheckMatch(droppedRingObject);

            // Started even when no match was found; in that case the loop is skipped and the menu
            // simply comes back.
            StartCoroutine(ExplodeMatches());
        }
        // The replayed ring is painted with the brush.
        else if (brushIsUsed)
        {
            brushIsUsed = false;

            // The gift is used.
            thereIsGift = false;
            giftOpened = false;
            circularProgressBar.ResetProgressBar();

            CheckMatch(paintedRingObject);

            StartCoroutine(ExplodeMatches());
        }
    }

    /// <summary>
    /// Hides the popup menu so that the match can be watched.
    /// </summary>
    public void RemovePopupMenu()
    {
        BM_MenuController.instance.menuPopup.SetActive(false);
        BM_MenuController.instance.transparentLayer.SetActive(false);
    }

    /// <summary>
    /// Shows the popup menu again after the match.
    /// </summary>
    void ShowPopupMenu()
    {
        BM_MenuController.instance.menuPopup.SetActive(true);
        BM_MenuController.instance.transparentLayer.SetActive(true);
    }

    /// <summary>
    /// Aspect ratio of the screen.
    /// </summary>
    public double DeviceAspectRatio()
    {
        return GameController.DeviceAspectRatio();
    }

    /// <summary>
    /// Sets the loaded match up: the board, the upcoming rings, the texts, the gift and the move to replay.
    /// </summary>
    public void LoadBestMatchSetup()
    {
        // LoadSavedRings must come before LoadDroppedRing, whose brush branch looks up an existing
        // ring in ringsOnBoard2D.
        LoadSavedRings();
        LoadUpcomingRings();
        LoadUIElements();
        LoadGift();
        LoadDroppedRing();
    }

    void LoadSavedRings()
    {
        // Number of rows in the save; with zero rows the board stays empty.
        int lenSaved = savedRing.GetLength(0);

        for (int i = 0; i < lenSaved; i++)
        {
            int xPos = savedRing[i, 0];
            int yPos = savedRing[i, 1];
            int innerCircleColorIndex = savedRing[i, 2];
            int outerRingColorIndex = savedRing[i, 3];

            InstantiateRingObject(xPos, yPos, innerCircleColorIndex, outerRingColorIndex);
        }
    }

    void LoadUpcomingRings()
    {
        // Slots 1 to 3 only; slot 0 holds the ring of the replayed move and is filled by
        // LoadDroppedRing.
        for (int i = 1; i < 4; i++)
        {
            InstantiateNextRing(
                savedUpcomingRing[i, 0],
                savedUpcomingRing[i, 1],
                savedUpcomingRing[i, 2]);
        }
    }

    void LoadUIElements()
    {
        scoreText.text = score.ToString();
        chainLengthText.text = matchChainLength.ToString();
        chainScoreText.text = matchChainScore.ToString();
    }

    void LoadGift()
    {
        // Three states: no gift yet shows the partial bar, an unopened gift shows the box, and an
        // opened gift resets the bar and shows the box opened at giftIndex.
        if (!thereIsGift)
        {
            circularProgressBar.UpdateProgressBar();
        }
        else
        {
            if (!giftOpened)
            {
                circularProgressBar.ActivateGiftBox();
            }
            else
            {
                circularProgressBar.ResetProgressBar();
                circularProgressBar.OpenGiftBox(giftIndex);
            }
        }
    }

    void LoadDroppedRing()
    {
        // The brush paints the ring in the cell: BM_RingObjectController brings the brush on it.
        if (brushWillBeUsed)
        {
            // The brush branch reads only the cell coordinates; the saved colors are not used
            // here.
            ringsOnBoard2D[savedDroppedRing[0], savedDroppedRing[1]].isDropped = true;
        }
        // A ring is dropped: BM_RingObjectController flies it to the cell.
        else
        {
            InstantiateNextRing(0, savedDroppedRing[2], savedDroppedRing[3]);
            // Marks the new slot 0 ring as picked up; nextRing[0] was set by the call just above.
            nextRing[0].GetComponent<BM_RingObjectController>().isPickedUp = true;
        }
    }

    void CreateGridCells()
    {
        // With 0.1 spacing, column j sits at -2.2 + 1.1j, so columns 0 to 4 run from -2.2 to 2.2
        // and the 5 by 5 board is centred on the origin.
        Vector3 initialPos = new Vector3(-2.2f, -2.2f, 0);

        for (int i = 0; i < gridHeigth; i++)
        {
            for (int j = 0; j < gridWidth; j++)
            {
                float x_pos = initialPos.x + j + spaceBetweenRows * j;
                float y_pos = initialPos.y + i + spaceBetweenColumns * i;
                gridCell = Instantiate(gridPrefab, new Vector3(x_pos, y_pos, 0),
                    Quaternion.identity) as GameObject;
                // Cells are named Grid_x_y, with the column first.
                gridCell.name = "Grid_" + j + "_" + i;
                gridCell.transform.parent = grid;

                BM_GridManager gs = gridCell.GetComponent<BM_GridManager>();
                gs.xCoord = j;
                gs.yCoord = i;
                grids2D[j, i] = gs;
            }
        }

        // The whole board is then raised by 3.5% of the world height.
        grid.transform.position = new Vector3(0, worldSize.y * 0.035f, 0);
    }

    /// <summary>
    /// Places a restored ring as a child of its cell, slightly in front of it, and registers it in
    /// the cell, ringsOnBoard2D and ringsOnBoard. Both color indices must be valid indices into
    /// colorArray.
    /// </summary>
    void InstantiateRingObject(int xPos, int yPos, int innerCircleColorIndex, int outerRingColorIndex)
    {
        BM_GridManager gs = grids2D[xPos, yPos];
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
        ringObject.GetComponent<CircleCollider2D>().enabled = false;

        BM_RingObjectController ro = ringObject.GetComponent<BM_RingObjectController>();
        ro.enabled = true;
        ro.isDropped = false;
        ro.isPickedUp = false;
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

        ro.CreateNeighborList();

        for (int i = 0; i < ro.neighbors.Count; i++)
        {
            BM_RingObjectController ron = ro.neighbors[i];
            ron.AddNeighbor(ro);
        }
    }

    /// <summary>
    /// Side rings start at scale zero and grow over 0.2 seconds. Slots 0 and 1 grow to full
    /// scaleFactor and slots 2 and 3 to half, so on a narrow screen slot 2 ends at 0.25.
    /// </summary>
    void InstantiateNextRing(int indexNo, int innerCircleColorIndex, int outerRingColorIndex)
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

        BM_RingObjectController ro = ringObject.GetComponent<BM_RingObjectController>();
        ro.enabled = true;

        ro.outerRingRend.color = colorArray[outerRingColorIndex];
        ro.outerRingColor = outerRingColorIndex;

        ro.innerCircleRend.color = colorArray[innerCircleColorIndex];
        ro.innerCircleColor = innerCircleColorIndex;

        // The ring in hand is full size, the upcoming ones half.
        Vector3 newScale = scaleFactor * 0.5f * Vector3.one;
        if (indexNo <= 1)
        {
            newScale = scaleFactor * 1f * Vector3.one;
        }

        StartCoroutine(ShowNextRing(ringObject, newScale, 0.2f));

        // Kept so that LoadDroppedRing can reach the controller of the slot 0 ring.
        nextRing[indexNo] = ringObject;
    }

    /// <summary>
    /// Lerps the scale each frame; the last assignment sets the exact target, since the final
    /// frame's fraction stays below 1.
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
    /// Matching uses only the outer ring color; the inner color plays no part.
    /// </summary>
    void CheckMatch(BM_RingObjectController r)
    {
        List<BM_RingObjectController> matchList = new List<BM_RingObjectController>();

        ConstructMatchList(r.outerRingColor, r, r.xCoord, r.yCoord, ref matchList);
        FixMatchList(r, matchList);
    }

    /// <summary>
    /// Depth-first fill over neighbor links. xCoord and yCoord stay those of the start ring for the
    /// whole recursion, so only same-colored rings sharing its row or column are added and searched
    /// further. The Contains check stops the search from cycling between linked neighbors.
    /// </summary>
    void ConstructMatchList(int color, BM_RingObjectController ringObject,
        int xCoord, int yCoord, ref List<BM_RingObjectController> matchedList)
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
    /// Splits the found rings into those in the start ring's column (same x, put in
    /// matchListHorizontal) and those in its row (same y, put in matchListVertical); the start ring
    /// counts in both. For example, from (2,2) with matches at (2,3), (2,4) and (3,2), the column
    /// holds 3 and matches, while the row holds 2 and does not.
    /// </summary>
    void FixMatchList(BM_RingObjectController ringObject, List<BM_RingObjectController> listToFix)
    {
        List<BM_RingObjectController> matchListVertical = new List<BM_RingObjectController>();
        List<BM_RingObjectController> matchListHorizontal = new List<BM_RingObjectController>();

        for (int i = 0; i < listToFix.Count; i++)
        {
            if (listToFix[i].xCoord == ringObject.xCoord)
            {
                matchListHorizontal.Add(listToFix[i]);
            }

            if (listToFix[i].yCoord == ringObject.yCoord)
            {
                matchListVertical.Add(listToFix[i]);
            }
        }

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
    /// Each pass scores one round, raises OnMatch, updates the bonus display, then rechecks every
    /// ring on the board; any new line sets isMatched again and runs another round.
    /// </summary>
    IEnumerator ExplodeMatches()
    {

        // Holds the bonus of the latest round only; that single value is added at the end.
        int bonusAmount = 0;

        while (isMatched)
        {
            isMatched = false;

            yield return delayBeforeExplodingMatches;
            SoundManager.instance.PlayMatchSound(matchMadeSound);

            int scoreIncrement = CalculateScoreIncrement();
            UpdateScore(scoreIncrement);

            if (OnMatch != null)
            {
                OnMatch();
            }

            int bonusCount = bonusList.Length;

            // Round 1 shows no bonus; rounds 2 to 14 read their table entry and later rounds get
            // the last entry.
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

            for (int i = 0; i < ringsOnBoard.Count; i++)
            {
                CheckMatch(ringsOnBoard[i]);
            }

            yield return delayBetweenMatches;
        }

        // matchRound is incremented after each round, so a value above 2 means at least two rounds
        // ran.
        if (matchRound > 2)
        {
            yield return delayBetweenBonusUpdates;
            SoundManager.instance.PlayBonusSound(bonusAddSound);
            bonusScoreAnimator.Play("BonusPointsOut");
            UpdateScore(bonusAmount);
            scoreAnimator.Play("ScoreBounce");
        }

        matchRound = 1;

        // The chain is over: the menu shows again.
        ShowPopupMenu();
    }

    /// <summary>
    /// Example: 4 matched rings in round 1 give 5·4 + 5·(4−3)² = 25, times 2⁰ = 25. The same 4
    /// rings in round 2 would give 50, and 3 rings in round 1 give 15.
    /// </summary>
    int CalculateScoreIncrement()
    {
        int matchCount = FindMatchCount();
        int calculatedScore = matchMultiplier * matchCount +
            bonusMultiplier * (int)Mathf.Pow(matchCount - minMatch, 2);
        calculatedScore = calculatedScore * (int)Mathf.Pow(roundMultiplier, matchRound - 1);

        return calculatedScore;
    }

    /// <summary>
    /// Counts every ring on the board that still has its isMatched flag set.
    /// </summary>
    int FindMatchCount()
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
    /// The same increment also feeds the gift bar.
    /// </summary>
    void UpdateScore(int increment)
    {
        score = score + increment;
        scoreText.text = score.ToString();
        UpdateGiftPercentage(increment);
    }

    void UpdateGiftPercentage(int increment)
    {
        // While a gift is waiting, points do not count toward the next gift.
        if (!thereIsGift)
        {
            giftScore = giftScore + increment;

            if (giftScore < giftTotal)
            {
                circularProgressBar.UpdateProgressBar();
            }
            else
            {
                // Example: giftScore 280 plus 25 gives 305, which reaches 300; PrepareGift then
                // sets giftScore to 0, so the 5 extra points are not carried over.
                PrepareGift();
            }
        }
    }

    void PrepareGift()
    {
        circularProgressBar.CompleteProgress();
        thereIsGift = true;
        giftScore = 0;
        circularProgressBar.ActivateGiftBox();
    }
}
