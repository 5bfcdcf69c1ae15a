using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Ring whose outer and inner colours are indices into BestmatchPlayer.colorArray, with 0 meaning
/// white; replays drops and brush painting while watchMatch is on.
/// </summary>
public class BM_RingObjectController : MonoBehaviour
{

    /// <summary>
    /// The grid cell its in.
    /// </summary>
    public GameObject gridCellToDrop;

    /// <summary>
    /// Outer ring color.
    /// </summary>
    public int outerRingColor;

    /// <summary>
    /// Inner circle color.
    /// </summary>
    public int innerCircleColor;

    /// <summary>
    /// Invisible color.
    /// </summary>
    Color transparentColor;

    /// <summary>
    /// Is the ring matched.
    /// </summary>
    public bool isMatched;

    /// <summary>
    /// Is the ring dropped by the user.
    /// </summary>
    public bool isDropped;

    /// <summary>
    /// Is the ring picked up by the user?
    /// </summary>
    public bool isPickedUp;

    /// <summary>
    /// X position of this ring on the 2D array.
    /// </summary>
    public int xCoord;

    /// <summary>
    /// Y position of this ring on the 2D array.
    /// </summary>
    public int yCoord;

    /// <summary>
    /// GridManager object in the tile.
    /// </summary>
    public BM_GridManager gM;

    /// <summary>
    /// Collider object which listens to the collision with the nearby cells.
    /// </summary>
    public CircleCollider2D ringCollider;

    /// <summary>
    /// Color renderer of the outer ring.
    /// </summary>
    public SpriteRenderer outerRingRend;

    /// <summary>
    /// Color renderer of the inner circle.
    /// </summary>
    public SpriteRenderer innerCircleRend;

    /// <summary>
    /// Sound effect of dropping the ring.
    /// </summary>
    public AudioClip dropSound;
	
    /// <summary>
    /// Time for the lerping animation movement of the ring.
    /// </summary>
	private float startTime;

    /// <summary>
    /// Journey length for the lerping animation movement of the ring.
    /// </summary>
    private float journeyLength;

    /// <summary>
    /// Object instanced for the dropping as we need to differentiate between the ring itself and the ring that has been dropped.
    /// </summary>
    private GameObject droppedRing;

    /// <summary>
    /// Controller for the ring that is instanced when dropped.
    /// </summary>
    private BM_RingObjectController droppedRingController;

    /// <summary>
    /// Starting position of the animation redirection.
    /// </summary>
    public Vector3 startPosition;

    /// <summary>
    /// Ending position of the animation redirection.
    /// </summary>
    private Vector3 endPosition;

    /// <summary>
    /// Brush gift object used for painting.
    /// </summary>
    private GameObject brushGift;

    /// <summary>
    /// Ring to be paint as a result of playing the gift.
    /// </summary>
    public BM_RingObjectController ringToPaint;

    /// <summary>
    /// Color to be painted to a controller.
    /// </summary>
    public int colorToPaint;

    /// <summary>
    /// Neighbor rings of the current controller.
    /// </summary>
    public List<BM_RingObjectController> neighbors = new List<BM_RingObjectController>();

    /// <summary>
    /// Depth of the positioning to avoid z-fighting.
    /// </summary>
    float posDepth = -0.5f;

    /// <summary>
    /// Wattiing time after everything is done. 
    /// </summary>
    public float animationWaitTime = 0.8f;

    /// <summary>
    /// Wait for seconds to provide a realtime feeling.
    /// </summary>
    WaitForSeconds waitTime = new WaitForSeconds(1);

    /// <summary>
    /// Wait for another seconds to provide separation when sliding from one cell to another.
    /// </summary>
    WaitForSeconds delay = new WaitForSeconds(0.5f);

    /// <summary>
    /// Speed of the lerping animation.
    /// </summary>
    float speed = 0.5f;

    /// <summary>
    /// We listen to the match action when the object is enabled. 
    /// </summary>
    private void OnEnable()
    {
        // Only enabled rings react to OnMatch; OnDisable and OnDestroy both remove the handler.
        BestmatchPlayer.OnMatch += Explode;
    }

    /// <summary>
    /// We unregister the Explode function in order to avoid errors after the script is closed or disabled.
    /// </summary>
    private void OnDisable()
    {
        BestmatchPlayer.OnMatch -= Explode;
    }

    /// <summary>
    /// We unregister the Explode function when the object is destroyed, too.
    /// </summary>
    private void OnDestroy()
    {
        BestmatchPlayer.OnMatch -= Explode;
    }


    // Set the current cell and find the brush gift if it will be used.
    void Start()
    {
        // Until a drop is replayed, the parent counts as the cell; DropRingObject compares against
        // the parent to tell a tile drop from a return.
        gridCellToDrop = transform.parent.gameObject;
        if (BestmatchPlayer.instance.brushWillBeUsed)
        {
            // Looked up once; the tagged brush must exist at this point for DeterminePaintPlace to
            // move it.
            brushGift = GameObject.FindWithTag("BrushGift");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Each branch sets a flag (isDropped, or isPickedUp) that stops it from running again on
        // later frames.
        if (BestmatchPlayer.instance.watchMatch)
        {
            // if picked up but not dropped, determine the placement 
            if (isPickedUp && !isDropped)
            {
                DetermineDropPlace();
            }
            // If not picked up but dropped, determin where to paint.
            else if (!isPickedUp && isDropped)
            {
                DeterminePaintPlace();
            }
        }
    }

    /// <summary>
    /// Determine the place to drop for the ring.
    /// </summary>
    public void DetermineDropPlace()
    {
        // Get the coordinates of the dropping ring.
        xCoord = BestmatchPlayer.instance.savedDroppedRing[0];
        // Layout of savedDroppedRing as read here: [0] is x, [1] is y, [3] is the paint colour
        // index.
        yCoord = BestmatchPlayer.instance.savedDroppedRing[1];

        // Find which gridTile has this coordinates.
        gM = BestmatchPlayer.instance.grids2D[xCoord, yCoord];

        // Get the game object and the position of that grid tile.
        gridCellToDrop = gM.gameObject;
        startPosition = transform.position;
        endPosition = gridCellToDrop.transform.position;
        // Z of -1 keeps the moving object in front of the board during the slide.
        endPosition.z = -1;
        
        // The ring is dropped now so this is true.
        isDropped = true;

        // Move the object to the final position.
        StartCoroutine(PlaceDroppedRing());
    }

    /// <summary>
    /// Determine the tile to pait for the ring.
    /// </summary>
    public void DeterminePaintPlace()
    {
        // Get the coordinates of the dropping ring.
        xCoord = BestmatchPlayer.instance.savedDroppedRing[0];
        yCoord = BestmatchPlayer.instance.savedDroppedRing[1];

        // Find which gridTile has this coordinates.
        gM = BestmatchPlayer.instance.grids2D[xCoord, yCoord];

        // Get the ring to paint and the color coordinates.
        ringToPaint = gM.ringWithin;
        // The colour to paint comes from the same saved drop record as the cell coordinates.
        colorToPaint = BestmatchPlayer.instance.savedDroppedRing[3];

        // Get the object and the position to which we change the place.
        startPosition = brushGift.transform.position;
        endPosition = ringToPaint.transform.position;
        endPosition.z = -1;

        // With both flags true, Update takes neither branch again.
        isPickedUp = true;

        // Play the paint animation and paint the ring.
        StartCoroutine(PlaceBrushGift());
    }

    /// <summary>
    /// Drop a new ring to the beginning of the replay.
    /// </summary>
    public void DropRingObject()
    {
        SoundManager.instance.PlayRandomized(dropSound);
        // If it is dropped on a tile
        if (gridCellToDrop != transform.parent.gameObject)
        {
            // Give it the parent and the position of the cell. Finally, take it a little bit back so that it looks like in the cell, not on top of it.
            transform.position = gridCellToDrop.transform.position;
            // World position is set before reparenting, so only z changes afterwards, to posDepth
            // (-0.5).
            transform.parent = gridCellToDrop.transform;
            Vector3 new_pos = transform.localPosition;
            new_pos.z = posDepth;
            transform.localPosition = new_pos;

            // Mark the ring as dropped.
            BestmatchPlayer.instance.objectDropped = true;
            // The controller recorded here is the one BestmatchPlayer treats as the last dropped
            // ring.
            BestmatchPlayer.instance.droppedRingObject = this;

            // Turn off the collider.
            ringCollider.enabled = false;
        }
        // If it is dropped not on a cell.
        else
        {
            // Give it the parent and the position of the dropper. Set the position a little bit back again, to look like on the dropper.
            transform.position = transform.parent.position;
            // Z is twice posDepth (-1.0). isDropped stays true, so while watchMatch is on the next
            // Update runs DeterminePaintPlace.
            transform.localPosition = new Vector3(0, 0, 2.0f * posDepth);
            isPickedUp = false;
        }

    }

    /// <summary>
    /// Picks up the ring.
    /// </summary>
    public void PickUpRingObject()
    {
        isPickedUp = true;
    }

    /// <summary>
    /// Add neighbor ring in the collider.
    /// </summary>
    /// <param name="r">Neighbor ring in the collider.</param>
    public void AddNeighbor(BM_RingObjectController r)
    {
        // The Contains check keeps entries unique, so the single Remove in RemoveNeighbor clears a
        // neighbour fully.
        if (!neighbors.Contains(r))
        {
            neighbors.Add(r);
        }
    }

    /// <summary>
    /// Remove the neoghbor when it is detached by something.
    /// </summary>
    /// <param name="r">Neighbor ring outside of the collider.</param>
    public void RemoveNeighbor(BM_RingObjectController r)
    {
        if (neighbors.Contains(r))
        {
            neighbors.Remove(r);
        }
    }

    /// <summary>
    /// Adds the rings in the adjacent cells to the neighbor list.
    /// </summary>
    public void CreateNeighborList()
    {
        // If there is a left ring, add it to the list.
        if (xCoord - 1 >= 0 && BestmatchPlayer.instance.ringsOnBoard2D[xCoord - 1, yCoord] != null)
        {
            // Only the four edge-adjacent cells count; each bounds check runs before the array
            // read, so edge cells never index out of range.
            AddNeighbor(BestmatchPlayer.instance.ringsOnBoard2D[xCoord - 1, yCoord]);
        }

        // If there is a right ring, add it to the list.
        if (xCoord + 1 < BestmatchPlayer.instance.gridWidth && BestmatchPlayer.instance.ringsOnBoard2D[xCoord + 1, yCoord] != null)
        {
            AddNeighbor(BestmatchPlayer.instance.ringsOnBoard2D[xCoord + 1, yCoord]);
        }

        // If there is a bottom ring, add it to the list.
        if (yCoord - 1 >= 0 && BestmatchPlayer.instance.ringsOnBoard2D[xCoord, yCoord - 1] != null)
        {
            AddNeighbor(BestmatchPlayer.instance.ringsOnBoard2D[xCoord, yCoord - 1]);
        }

        // If there is a top ring, add it to the list.
        if (yCoord + 1 < BestmatchPlayer.instance.gridHeigth && BestmatchPlayer.instance.ringsOnBoard2D[xCoord, yCoord + 1] != null)
        {
            AddNeighbor(BestmatchPlayer.instance.ringsOnBoard2D[xCoord, yCoord + 1]);
        }
    }
    
    // Handles when the ring is ready to play animation and animates the game.
    public void Explode()
    {
        // If this ring is matched.
        if (isMatched)
        {
            // Turn the match variable off.
            isMatched = false;

            // Play the outer ring animation, always.
            PlayOuterAnimation();

            // If the inner circle color is not white.
            if (innerCircleColor != 0)
            {
                // Play the inner ring animation, due to the update alse play animation but do not get destroyed, only update colors.
                PlayInnerAnimation();
                // PlayInnerAnimation must run first because it reads innerCircleColor, which
                // UpdateRing sets to 0. A ring thus survives matches while its inner colour is not
                // white, and the next match removes it.
                UpdateRing();
            }
            // If it is white, due to the exploion remove the ring from the board.
            else
            {
                // References are cleared before Destroy, so neighbours and the board arrays do not
                // keep pointing at the removed ring.
                RemoveRingObjectFromBoard();
                DestroyRingObject();
            }

        }
    }

    /// <summary>
    /// Plays the animation for the outer ring.
    /// </summary>
    public void PlayOuterAnimation()
    {
        // Play the match particle animation.
        Color c = BestmatchPlayer.instance.colorArray[outerRingColor];
        // The match burst uses the outer colour at 80% opacity and overwrites the tile's particle
        // colour on every match.
        c.a = 0.8f;
        gM.matchFX.startColor = c;
        gM.matchFX.Play();
    }

    /// <summary>
    /// Plays the animation for the inner cicle as the tile is selected during  the match.
    /// </summary>
    public void PlayInnerAnimation()
    {
        // Turn the renderers of this ring off.
        innerCircleRend.enabled = false;
        outerRingRend.enabled = false;
        // The tile's Update sees this flag and calls StopRingAnimation 0.6 s later, which shows
        // these renderers again.
        gM.animationIsOn = true;

        // Copy the sprites into the animator object.
        gM.innerCircleRenderer.color = BestmatchPlayer.instance.colorArray[innerCircleColor];
        // Both overlay parts take the inner colour, because UpdateRing makes it the new outer
        // colour.
        gM.outerRingRenderer.color = BestmatchPlayer.instance.colorArray[innerCircleColor];

        // Start the animation by activation the animator object.
        gM.innerCircleAnimator.gameObject.SetActive(true);


    }

    /// <summary>
    /// Updates the ring after animations.
    /// </summary>
    public void UpdateRing()
    {
        // Move the innerCircle color to the outerColor.
        outerRingRend.color = BestmatchPlayer.instance.colorArray[innerCircleColor];
        outerRingColor = innerCircleColor;

        // Set the inner circle's color 0 (white).
        innerCircleRend.color = BestmatchPlayer.instance.colorArray[0];
        innerCircleColor = 0;
    }

    /// <summary>
    /// Removes the disappeared ring from the board.
    /// </summary>
    public void RemoveRingObjectFromBoard()
    {
        // Remove this ring from the neighbors of the remaining rings.
        for (int i = 0; i < neighbors.Count; i++)
        {
            // Only the neighbours' lists change, never this one, so indexing through it stays
            // valid.
            BM_RingObjectController n = neighbors[i];
            n.RemoveNeighbor(this);
        }

        // Remove this ring from the ring list.
        BestmatchPlayer.instance.ringsOnBoard.Remove(this);

        // Remove this ring from the 2D array that holds the locations.
        BestmatchPlayer.instance.ringsOnBoard2D[xCoord, yCoord] = null;

        // Since there is no in this grid cell, set the remove from the cell.
        gM.ringWithin = null;

        // Turn the collider on for this grid cell, so that it can respond to events.
        gM.collider.enabled = true;
    }

    /// <summary>
    /// Destroy the ring after animation.
    /// </summary>
    public void DestroyRingObject()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Places the dropped rings to grid cell while moving smoothly.
    /// </summary>
    /// <returns></returns>
    IEnumerator PlaceDroppedRing()
    {
        // Wait for a certain period.
        yield return waitTime;

        // Calculate the total change.
        startTime = Time.time;
        journeyLength = Vector3.Distance(startPosition, endPosition);

        // Do the process until objects are close enough.
        while (Vector3.Distance(transform.position, endPosition) > 0.01f)
        {
            // Calculate the journey length.
            float distCovered = (Time.time - startTime) * speed;
            // Lerp runs from the current position, so each frame covers fracJourney of the
            // remaining gap and the motion eases out. Example: speed 0.5 and journeyLength 2 give
            // t 0.25 after 1 s, and from 4 s on t reaches 1 and the ring snaps to endPosition.
            float fracJourney = distCovered / journeyLength;

            // Lerp it!
            transform.position = Vector3.Lerp(transform.position, endPosition, fracJourney);
            yield return null;
        }

        // Wait a little bit.
        yield return delay;

        // Finally drop the ring into the cell.
        DropRingObject();
    }

    /// <summary>
    /// Moves the brush to the ring to paint it smoothly.
    /// </summary>
    /// <returns></returns>
    IEnumerator PlaceBrushGift()
    {
        // Wait for a specific amount of seconds.
        yield return waitTime;

        // Calculate the total change.
        startTime = Time.time;
        journeyLength = Vector3.Distance(startPosition, endPosition);


        // Do the process until objects are close enough.
        while (Vector3.Distance(brushGift.transform.position, endPosition) > 0.01f)
        {
            // Calculate the journey length.
            float distCovered = (Time.time - startTime) * speed;
            // Same eased movement as PlaceDroppedRing, applied to the brush.
            float fracJourney = distCovered / journeyLength;

            // Lerp it!
            brushGift.transform.position = Vector3.Lerp(brushGift.transform.position, endPosition, fracJourney);
            yield return null;
        }

        // Wait a little bit.
        yield return delay;

        // Play the paint animation.
        gM.paintAnimationRenderer.color = BestmatchPlayer.instance.colorArray[colorToPaint];
        // The paint animator stays active through the second delay and is turned off after the
        // ring's colour changes.
        gM.paintAnimator.gameObject.SetActive(true);
        SoundManager.instance.PlaySingle(gM.paintSplatClip);

        // Destroy the brush gift.
        Destroy(brushGift);

        // Wait a little bit.
        yield return delay;

        // Finally paint the ring.
        ringToPaint.outerRingRend.color = BestmatchPlayer.instance.colorArray[colorToPaint];
        ringToPaint.outerRingColor = colorToPaint;
        // These tell BestmatchPlayer that the brush gift is spent and which ring it painted.
        BestmatchPlayer.instance.brushIsUsed = true;
        BestmatchPlayer.instance.paintedRingObject = ringToPaint;
        gM.paintAnimator.gameObject.SetActive(false);
        // Shows the closed gift box again once the brush has been used.
        BestmatchPlayer.instance.circularProgressBar.RestartGiftCount();
    }

  
}
