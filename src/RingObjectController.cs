/*
 * Drives one ring piece on the board. While the ring is held, Update keeps choosing the nearest
 * overlapping grid cell from a list that the trigger callbacks maintain, and moves that cell's
 * highlighter to it. DropRingObject then does one of three things: it discards the ring at the
 * trash can for coins, snaps the ring into the chosen cell and hands it to GameManager, or sends
 * it back to its parent cell. PickUpRingObject has to run before a drop, because during the
 * tutorial it stores the tutorial reference that DropRingObject later uses. Once a ring is placed,
 * its grid coordinates index GameManager.ringsOnBoard2D to build neighbor links, and
 * GameManager.OnMatch calls Explode to peel or remove matched rings.
 */
using System.Collections.Generic;
using UnityEngine;

public class RingObjectController : MonoBehaviour
{    
    /// <summary>
    /// Grid cells whose triggers currently overlap this ring. OnTriggerEnter2D adds to it,
    /// OnTriggerExit2D removes from it, and DetermineDropPlace scans it every frame while the ring
    /// is held.
    /// </summary>
    public List<GameObject> collidingGridCells;
    /// <summary>
    /// The cell the ring would land in if it were dropped now. It starts as the parent cell and
    /// falls back to it whenever no cell overlaps, and DropRingObject reads that value as "go back
    /// home".
    /// </summary>
    public GameObject gridCellToDrop;
    public GameObject highlightedCell;
    public GameObject highlighter;
    public Animator highlighterAnimator;
    private GameObject trashCan;
    private Animator trashAnimator;
    private ParticleSystem ringBreakFX;
    public Drag drag;
    public float currentDistanceFromCell;
    /// <summary>
    /// Running minimum for the nearest-cell search, reset to 15 after every scan. Because the
    /// comparison is strict, a cell 15 units or farther away is never chosen.
    /// </summary>
    public float lastDistanceFromCell = 15f;
    /// <summary>
    /// outerRingColor and innerCircleColor are indices into GameManager.instance.colorArray.
    /// Explode treats an inner index of 0 as "no inner circle left".
    /// </summary>
    public int outerRingColor;
    public int innerCircleColor;
    private Color transparentColor;
    public List<RingObjectController> neighbors = new List<RingObjectController>();
    public bool isMatched;
    public bool isDropped;
    public bool isPickedUp;
    public bool isTrash;
    /// <summary>
    /// Local z of a placed ring. A ring returned to its parent cell is set to twice this value,
    /// which is -1.
    /// </summary>
    private float posDepth = -0.5f;
    public int xCoord;
    public int yCoord;
    public GridManager gM;
    public CircleCollider2D ringCollider;
    public SpriteRenderer outerRingRend;
    public SpriteRenderer innerCircleRend;
    public AudioClip dropSound;
    public AudioClip sendToTrashSound;
    public float animationWaitTime = 0.8f;
    private TutorialHandController tutorial;
    public bool isTutorialRing;

    /// <summary>
    /// The handler is added here and removed in OnDisable and OnDestroy, so an inactive or
    /// destroyed ring never receives OnMatch. Removing a delegate that is not subscribed has no
    /// effect, so the second removal does no harm.
    /// </summary>
    void OnEnable()
    {
        GameManager.OnMatch += Explode;
    }

    void OnDisable()
    {
        GameManager.OnMatch -= Explode;
    }

    void OnDestroy()
    {
        GameManager.OnMatch -= Explode;
    }

    void Start()
    {
        // The parent at start is the ring's home cell and the default drop target.
        gridCellToDrop = transform.parent.gameObject;
        trashCan = GameObject.FindWithTag("TrashCan");
        trashAnimator = trashCan.GetComponent<Animator>();
        // Passing true includes inactive children, so the break effect is found even while its
        // object is disabled.
        ringBreakFX = trashCan.GetComponentInChildren<ParticleSystem>(true);        
    }

    void Update()
    {        
        // The search runs only between pick-up and a successful placement. Once isDropped is set,
        // nothing in this class clears it.
        if (isPickedUp && !isDropped)
        {
            DetermineDropPlace ();
        }        
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // The Contains check keeps a single entry per cell even if the enter event fires again.
        if (other.CompareTag("GridCell") && !collidingGridCells.Contains(other.gameObject))
        {
            collidingGridCells.Add(other.gameObject);
        }
        else if (other.CompareTag ("TrashCan"))
        {
            // isTrash decides which branch DropRingObject takes, and the trash animator's
            // TrashOpen flag follows it.
            isTrash = true;
            trashAnimator.SetBool ("TrashOpen", true);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // Any listed cell is removed on exit, whatever its tag.
        if (collidingGridCells.Contains(other.gameObject))
        {
            collidingGridCells.Remove(other.gameObject);
        }
        else if (other.CompareTag ("TrashCan"))
        {
            isTrash = false;
            trashAnimator.SetBool ("TrashOpen", false);
        }
    }

    /// <summary>
    /// Linear minimum search over the overlapping cells. For example, with distances 1.2 and then
    /// 0.7, the minimum becomes 1.2 and then 0.7, so the second cell wins. The highlighter is
    /// swapped only when the winner changes. Resetting to 15 afterwards makes each frame start a
    /// fresh search instead of comparing against the previous frame's minimum.
    /// </summary>
    public void DetermineDropPlace()
    {
        if (collidingGridCells.Count > 0)
        {
            for (int i = 0; i < collidingGridCells.Count; i++)
            {
                currentDistanceFromCell = Vector3.Distance(transform.position, collidingGridCells[i].transform.position);

                if (currentDistanceFromCell < lastDistanceFromCell)
                {
                    lastDistanceFromCell = currentDistanceFromCell;
                    gridCellToDrop = collidingGridCells[i];
                }
            }

            if (highlightedCell != gridCellToDrop)
            {
                TurnOffHighlightedCell();
                // Each cell carries its own highlighter on its GridManager. The reference is
                // cached so TurnOffHighlightedCell can hide it later.
                GridManager gridManager = gridCellToDrop.GetComponent<GridManager>();
                highlighter = gridManager.highlighter;
                highlighter.SetActive(true);
                highlightedCell = gridCellToDrop;
            }

            lastDistanceFromCell = 15f;
        }
        else
        {
            // With no overlapping cell, the highlight is cleared and the target reverts to the
            // home cell.
            TurnOffHighlightedCell();
            highlightedCell = null;
            gridCellToDrop = transform.parent.gameObject;
            lastDistanceFromCell = 15f;

        }
    }

    /// <summary>
    /// Hides the cached highlighter only when some cell is marked as highlighted. It does not clear
    /// highlightedCell; callers do that themselves.
    /// </summary>
    public void TurnOffHighlightedCell ()
    {
        if (highlightedCell != null)
        {
            highlighter.SetActive(false);
        }
    }

    /// <summary>
    /// The trash branch charges for the ring and destroys it when enough coins are available. If
    /// coins are short, or if no new cell was chosen, the ring returns to its parent and stays
    /// draggable. Otherwise the ring is moved into gridCellToDrop and locked there.
    /// </summary>
    public void DropRingObject ()
    {
        if (isTrash)
        {
            trashAnimator.SetBool ("TrashOpen", false);
            // The check is >=, so a balance exactly equal to trashPrice still pays.
            if (GameManager.instance.totalCoinCount >= GameManager.instance.trashPrice)
            {
                ringBreakFX.startColor = GameManager.instance.colorArray[outerRingColor];
                ringBreakFX.Play();
                GameManager.instance.UpdateCoinCount();
                SendToTrash();
            }
            else
            {
                MenuController.instance.CallMethod ("OpenPopupNotEnoughCoins");
                // The world position first moves the ring to the parent cell. The local position
                // then pins it at the cell's origin with z = -1.
                transform.position = transform.parent.position;
                transform.localPosition = new Vector3(0, 0, 2 * posDepth);
                isPickedUp = false;
            }
        }
        else
        {
            SoundManager.instance.PlayRandomized(dropSound);
            // Dropping back onto the current parent counts as no move.
            if (gridCellToDrop != transform.parent.gameObject)
            {
                transform.position = gridCellToDrop.transform.position;
                // The world position is set before reparenting so the local coordinates line up
                // with the new cell. Only z is then adjusted.
                transform.parent = gridCellToDrop.transform;
                Vector3 tmpPos = transform.localPosition;
                tmpPos.z = posDepth;
                transform.localPosition = tmpPos;
                // The ring takes its coordinates from the cell. Those coordinates later index
                // ringsOnBoard2D in CreateNeighborList and RemoveRingObjectFromBoard.
                gM = gridCellToDrop.GetComponent<GridManager>();
                xCoord = gM.xCoord;
                yCoord = gM.yCoord;
                isDropped = true;
                TurnOffHighlightedCell();
                
                // GameManager is told which ring landed. Then the drag, the ring collider and the
                // cell collider are disabled, and the cell collider stays off until
                // RemoveRingObjectFromBoard enables it again.
                GameManager.instance.objectDropped = true;
                GameManager.instance.droppedRingObject = this;
                drag.enabled = false;
                ringCollider.enabled = false;
                gM.collider.enabled = false ;
                if (!GameController.instance.tutorialCompleted)
                {
                    // The tutorial moves to its next step only on a successful placement. The
                    // tutorial reference used here was set in PickUpRingObject.
                    tutorial.tutorialNumber++;
                    tutorial.PlayTutorial(tutorial.tutorialNumber);
                }
                
            }
            else
            {
                transform.position = transform.parent.position;
                transform.localPosition = new Vector3(0, 0, 2 * posDepth);
                isPickedUp = false;
                if (!GameController.instance.tutorialCompleted)
                {
                    // A failed drop replays the same tutorial step.
                    tutorial.PlayTutorial(tutorial.tutorialNumber);
                }
            }
        }

    }

    /// <summary>
    /// During the tutorial, picking up pauses the hand guide. It stops the MoveHand coroutine by
    /// name, resets and hides the hand, and has GameManager set up the colliders for the current
    /// step.
    /// </summary>
    public void PickUpRingObject()
    {
        isPickedUp = true;
        if (!GameController.instance.tutorialCompleted)
        {
            tutorial = GameManager.instance.tutorial;
            tutorial.playTutorial = false;
            tutorial.StopCoroutine ("MoveHand");
            tutorial.tutorHand.transform.position = tutorial.startPosition;
            GameManager.instance.SetupTutorialColliders(tutorial.tutorialNumber);        
            tutorial.tutorHand.SetActive (false);
        }
    }

    /// <summary>
    /// AddNeighbor and RemoveNeighbor keep the list free of duplicates.
    /// </summary>
    public void AddNeighbor (RingObjectController r)
    {
        if (!neighbors.Contains(r))
        {
            neighbors.Add(r);
        }
    }

    public void RemoveNeighbor(RingObjectController r)
    {
        if (neighbors.Contains(r))
        {
            neighbors.Remove(r);     
        }
    }

    /// <summary>
    /// Checks the four orthogonal cells, guarding each index against the board edge before reading
    /// the array. For example, at (0, 2) the x - 1 check is skipped and only (1, 2), (0, 1) and (0,
    /// 3) are read. Only this ring's own list is updated.
    /// </summary>
    public void CreateNeighborList()
    {
        if (xCoord - 1 >= 0 && GameManager.instance.ringsOnBoard2D[xCoord - 1, yCoord] != null)
        {
            AddNeighbor(GameManager.instance.ringsOnBoard2D[xCoord - 1, yCoord]);
        }
        if (xCoord + 1 < GameManager.instance.gridWidth && GameManager.instance.ringsOnBoard2D[xCoord + 1, yCoord] != null)
        {
            AddNeighbor(GameManager.instance.ringsOnBoard2D[xCoord + 1, yCoord]);
        }
        if (yCoord - 1 >= 0 && GameManager.instance.ringsOnBoard2D[xCoord, yCoord - 1] != null)
        {
            AddNeighbor(GameManager.instance.ringsOnBoard2D[xCoord, yCoord - 1]);
        }
        if (yCoord + 1 < GameManager.instance.gridHeigth && GameManager.instance.ringsOnBoard2D[xCoord, yCoord + 1] != null)
        {
            AddNeighbor(GameManager.instance.ringsOnBoard2D[xCoord, yCoord + 1]);
        }       
    }

    /// <summary>
    /// Every subscribed ring runs this for each OnMatch event, but only rings flagged isMatched
    /// act. The flag is cleared first so a repeated event does nothing more. A ring with a non-zero
    /// inner color loses one layer; a ring without one is taken off the board data and destroyed.
    /// </summary>
    public void Explode ()
    {
        if (isMatched)
        {
            isMatched = false;
            PlayOuterAnimation();
            if (innerCircleColor != 0)
            {
                PlayInnerAnimation ();
                UpdateRing();
            }
            else
            {
                RemoveRingObjectFromBoard();
                DestroyRingObject();
            }
        }
        
    }

    public void PlayOuterAnimation ()
    {
        Color color = GameManager.instance.colorArray[outerRingColor];
        // The match effect uses the outer color at 0.8 alpha.
        color.a = 0.8f;
        gM.matchFX.startColor = color;
        gM.matchFX.Play();
    }

    /// <summary>
    /// Hides this ring's renderers and lets the cell's own renderers and animator show the inner
    /// color. This must run before UpdateRing, because UpdateRing sets innerCircleColor to 0.
    /// </summary>
    public void PlayInnerAnimation ()
    {
        innerCircleRend.enabled = false;
        outerRingRend.enabled = false;
        gM.animationIsOn = true;
        gM.innerCircleRenderer.color = GameManager.instance.colorArray[innerCircleColor];
        gM.outerRingRenderer.color = GameManager.instance.colorArray[innerCircleColor];
        gM.innerCircleAnimator.gameObject.SetActive(true);
    }

    /// <summary>
    /// The inner color moves outward. For example, outer 3 with inner 5 becomes outer 5 with inner
    /// 0, and the inner renderer is tinted with colorArray[0].
    /// </summary>
    public void UpdateRing ()
    {
        outerRingRend.color = GameManager.instance.colorArray[innerCircleColor];
        outerRingColor = innerCircleColor;

        innerCircleRend.color = GameManager.instance.colorArray[0];
        innerCircleColor = 0;
    }

    /// <summary>
    /// Removes this ring from each neighbor's list, then clears its entries in ringsOnBoard and
    /// ringsOnBoard2D. Re-enabling the cell collider frees the cell so another ring can be dropped
    /// there. This ring's own neighbor list is left unchanged.
    /// </summary>
    public void RemoveRingObjectFromBoard ()
    {
        for (int i = 0; i < neighbors.Count; i++)
        {
            RingObjectController rC = neighbors[i];
            rC.RemoveNeighbor(this);
        }

        GameManager.instance.ringsOnBoard.Remove(this);
        GameManager.instance.ringsOnBoard2D[xCoord, yCoord] = null;

        gM.ringWithin = null;
        gM.collider.enabled = true;
    }

    public void DestroyRingObject()
    {
        Destroy (gameObject);
    }
    
    /// <summary>
    /// The upcoming rings are advanced before the object is destroyed. Unity applies Destroy at the
    /// end of the frame.
    /// </summary>
    public void SendToTrash()
    {
        SoundManager.instance.PlayRandomized(sendToTrashSound);
        GameManager.instance.UpdateNextRings();
        Destroy(gameObject);
    }
}
