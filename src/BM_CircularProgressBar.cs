using UnityEngine;

/// <summary>
/// The ring is drawn as two halves: the right half covers scores below half of giftTotal, the left
/// half covers the rest.
/// </summary>
public class BM_CircularProgressBar : MonoBehaviour {

    public GameObject leftRingOff;              // Left ring object we want to rotate.
    public GameObject leftRingOn;               // Left ring object we want to rotate.
    public GameObject rightRingOff;             // Right ring object we want to rotate.
    public GameObject rightRingOn;              // Right ring object we want to rotate.
    public GameObject giftBoxOnImage;           // Gift box we want to show.
    public GameObject giftBoxOffImage;          // Gift box we want to hide.
    public AudioClip giftReadySound;            // When the gift is ready to be opened.
    public AudioClip giftOpenSound;             // When the player opens the gift box.
    public GameObject[] giftPrefabs;            // Look up table for unpacked gifts.
    public GameObject[] giftPrefabsHD;          // Look up table for opened high definiton gifts (compatible with tablets).
    private GameObject giftToInstantiate;       // Current instantiated gift.
    private GameObject gift;                    // Current instantiated gift.

    /// <summary>
    /// Receives the current score from the BestmatchPlayer and calculate the angle the ring should be rotated to illustrate the progress
    /// </summary>
    public void UpdateProgressBar()
    {
        // giftTotal must be positive. Example: giftTotal 10 gives 36 degrees per point.
        float deltaAngle = 360f / BestmatchPlayer.instance.giftTotal;                                           // deltaAngle provides us to find out the angle where the ring should be rotated to.

        // If the score is less than a halfTotal, rotate the rightRingOff.
        if (BestmatchPlayer.instance.giftScore < 0.5f * BestmatchPlayer.instance.giftTotal)
        {
            // Example: score 3 of 10 turns the right ring to -108 degrees.
            float finalAngle = BestmatchPlayer.instance.giftScore * deltaAngle;                                 // Calculate the final angle.
            Quaternion rotateValue = Quaternion.Euler(new Vector3(0, 0, - finalAngle));                         // Calculate the rotation based on finalAngle.
            rightRingOff.transform.rotation = rotateValue;                                                      // Set the rotation of the ring.
        }
        // If the score is greater than a halfTotal, but ıt is not complete, rotate the rightRingOff and leftRingOff.
        else if (BestmatchPlayer.instance.giftScore < BestmatchPlayer.instance.giftTotal)
        {
            // These branches only ever deactivate rings; ResetProgressBar is what turns them back
            // on.
            rightRingOff.SetActive(false);                                                                      // Deactivate the rightRingOff.
            // Example: score 7 of 10 gives (7 - 5) * 36 = 72, so the left ring turns to -72
            // degrees.
            float finalAngle = (BestmatchPlayer.instance.giftScore - 0.5f * BestmatchPlayer.instance.giftTotal) * deltaAngle;       // Calculate the final angle by subtracting 180 degrees.
            Quaternion rotateValue = Quaternion.Euler(new Vector3(0, 0, - finalAngle));                         // Calculate the rotation.
            leftRingOff.transform.rotation = rotateValue;                                                       // Set the rotation of the ring.
        }
        // If the progress is complete;
        else
        {
            rightRingOff.SetActive(false);
            leftRingOff.SetActive(false);
        }
    }

    /// <summary>
    /// Called when the progress bar is filled. 
    /// </summary>
    public void CompleteProgress()
    {
        leftRingOff.SetActive(false);
        rightRingOff.SetActive(false);

        // Rotations are cleared while the rings are hidden, so the next fill starts from zero.
        rightRingOff.transform.rotation = Quaternion.identity;
        leftRingOff.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Reset the progress bar.
    /// </summary>
    public void ResetProgressBar()
    {
        rightRingOff.SetActive(true);
        leftRingOff.SetActive(true);

        rightRingOff.transform.rotation = Quaternion.identity;
        leftRingOff.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Activate the gift box when it is ready to be opened.
    /// </summary>
    public void ActivateGiftBox()
    {
        if (BestmatchPlayer.instance.thereIsGift)
        {
            // Resetting here reactivates both rings at zero while the ready box is shown.
            ResetProgressBar();
            giftBoxOffImage.SetActive(false);
            giftBoxOnImage.SetActive(true);
            SoundManager.instance.PlaySingle(giftReadySound);
        }
    }

    /// <summary>
    /// Opens the gift box when the player clicked on itn.
    /// </summary>
    /// <param name="giftIndex">
    /// Index for the instantiated gift.
    /// </param>
    public void OpenGiftBox(int giftIndex)
    {
        BestmatchPlayer.instance.giftOpened = true;
        giftBoxOffImage.SetActive(false);
        giftBoxOnImage.SetActive(false);

        // Below an aspect ratio of 1.5 the HD prefab is chosen; both arrays need an entry at
        // giftIndex.
        if (BestmatchPlayer.instance.DeviceAspectRatio() < 1.5)
        {
            giftToInstantiate = giftPrefabsHD[giftIndex];
        }
        else
        {
            giftToInstantiate = giftPrefabs[giftIndex];
        }

        Vector3 spawnPosition = transform.position;
        gift = Instantiate(giftToInstantiate, spawnPosition, Quaternion.identity) as GameObject;
        // Parenting first lets the local position centre the gift on the bar, at z -1.5 in front
        // of it.
        gift.transform.parent = transform;
        gift.transform.localPosition = new Vector3(0, 0, -1.5f);
        gift.SetActive(true);
        SoundManager.instance.PlaySingle(giftOpenSound);
    }
    
    /// <summary>
    /// Show the inactive gift box again.
    /// </summary>
    public void RestartGiftCount()
    {
        giftBoxOffImage.SetActive(true);
    }
}
