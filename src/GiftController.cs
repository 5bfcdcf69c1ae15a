using UnityEngine;
using System.Collections;

public class GiftController : MonoBehaviour
{
    private Vector3 pickUpPosition;                                 // Where the gift was picked up.
    private float maxDistanceToRing = 0.5f;                         // A ring within half a cell of the gift is under it.
    private WaitForSeconds paintTime = new WaitForSeconds(0.5f);    // Time the paint animation plays.

    /// <summary>
    /// Remembers where the gift was picked up.
    /// </summary>
    /// <param name="gift">Gift object.</param>
    public void PickUpGiftObject(GameObject gift)
    {
        pickUpPosition = gift.transform.position;
    }

    /// <summary>
    /// Uses the gift on the ring it is dropped on, or puts it back where it was picked up.
    /// </summary>
    /// <param name="gift">Gift object.</param>
    public void DropGiftObject(GameObject gift)
    {
        RingObjectController ring = FindRingUnderGift(gift);

        // Not on a ring: back where it was.
        if (ring == null)
        {
            gift.transform.position = pickUpPosition;
            return;
        }

        if (gift.tag == "BrushGift")
        {
            PaintRing(ring);
        }
        else if (gift.tag == "HammerGift")
        {
            BreakRing(ring);
        }

        // The gift is used.
        GameManager.instance.thereIsGift = false;
        GameManager.instance.giftOpened = false;
        GameManager.instance.giftBoxController.oneLastGift = false;
        GameManager.instance.giftBoxController.tutorHand.SetActive(false);
        GameManager.instance.circularProgressBar.ResetProgressBar();
        GameManager.instance.giftBoxController.RestartGiftCount();

        if (gift.tag == "BrushGift")
        {
            // The brush stays on the ring while the paint animation plays.
            gift.GetComponent<Drag>().enabled = false;
            StartCoroutine(FinishPainting(ring.gM, gift));
        }
        else
        {
            Destroy(gift);
        }
    }

    /// <summary>
    /// Finds the nearest ring on the board within half a cell of the gift.
    /// </summary>
    /// <param name="gift">Gift object.</param>
    /// <returns>The ring, or null if there is none.</returns>
    RingObjectController FindRingUnderGift(GameObject gift)
    {
        RingObjectController nearestRing = null;
        float nearestDistance = maxDistanceToRing;
        Vector3 giftPosition = gift.transform.position;

        for (int i = 0; i < GameManager.instance.ringsOnBoard.Count; i++)
        {
            RingObjectController ring = GameManager.instance.ringsOnBoard[i];
            Vector3 ringPosition = ring.transform.position;
            ringPosition.z = giftPosition.z;
            float distance = Vector3.Distance(giftPosition, ringPosition);

            if (distance <= nearestDistance)
            {
                nearestDistance = distance;
                nearestRing = ring;
            }
        }

        return nearestRing;
    }

    /// <summary>
    /// Paints the outer ring with the brush's color.
    /// </summary>
    /// <param name="ring">Ring to paint.</param>
    void PaintRing(RingObjectController ring)
    {
        int colorToPaint = GameManager.instance.giftIndex;

        // Record the move for the best match.
        GameManager.instance.tempMatchBrushWillBeUsed = true;
        GameManager.instance.tempMatchColorToPaint = colorToPaint;
        GameManager.instance.paintedRingObject = ring;
        GameManager.instance.WriteTempMatchSetup();

        // Play the paint animation.
        GridManager gM = ring.gM;
        gM.paintAnimationRenderer.color = GameManager.instance.colorArray[colorToPaint];
        gM.paintAnimator.gameObject.SetActive(true);
        SoundManager.instance.PlaySingle(gM.paintSplatClip);

        // Paint the ring; GameManager then checks its matches.
        ring.outerRingRend.color = GameManager.instance.colorArray[colorToPaint];
        ring.outerRingColor = colorToPaint;
        GameManager.instance.brushIsUsed = true;
    }

    /// <summary>
    /// Breaks the ring with the hammer.
    /// </summary>
    /// <param name="ring">Ring to break.</param>
    void BreakRing(RingObjectController ring)
    {
        GridManager gM = ring.gM;
        gM.breakFX.startColor = GameManager.instance.colorArray[ring.outerRingColor];
        gM.breakFX.Play();
        SoundManager.instance.PlaySingle(gM.ringBreakClip);

        ring.RemoveRingObjectFromBoard();
        ring.DestroyRingObject();
    }

    /// <summary>
    /// Turns the paint animation off after it played and destroys the brush.
    /// </summary>
    IEnumerator FinishPainting(GridManager gM, GameObject gift)
    {
        yield return paintTime;

        gM.paintAnimator.gameObject.SetActive(false);
        Destroy(gift);
    }
}
