using UnityEngine;

public class CircularProgressBar : MonoBehaviour {

    public GameObject leftRingOff;              // Left ring object we want to rotate.
    public GameObject rightRingOff;             // Right ring object we want to rotate.

    /// <summary>
    /// Receives the current score from the GameManager and calculate the angle the ring should be rotated to illustrate the progress
    /// </summary>
    public void UpdateProgressBar()
    {
        float deltaAngle = 360f / GameManager.instance.giftTotal;                                               // deltaAngle provides us to find out the angle where the ring should be rotated to.

        // If the score is less than a halfTotal, rotate the rightRingOff.
        if (GameManager.instance.giftScore < 0.5f * GameManager.instance.giftTotal)
        {
            float finalAngle = GameManager.instance.giftScore * deltaAngle;                                     // Calculate the final angle.
            Quaternion rotateValue = Quaternion.Euler(new Vector3(0, 0, - finalAngle));                         // Calculate the rotation based on finalAngle.
            rightRingOff.transform.rotation = rotateValue;                                                      // Set the rotation of the ring.
        }
        // If the score is greater than a halfTotal, but it is not complete, rotate the rightRingOff and leftRingOff.
        else if (GameManager.instance.giftScore < GameManager.instance.giftTotal)
        {
            rightRingOff.SetActive(false);                                                                      // Deactivate the rightRingOff.
            float finalAngle = (GameManager.instance.giftScore - 0.5f * GameManager.instance.giftTotal) * deltaAngle;               // Calculate the final angle by subtracting 180 degrees.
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
}
