using UnityEngine;
using System.Collections;

public class TutorialHandController : MonoBehaviour
{
    public GameObject tutorHand;                // Hand that shows the move.
    public Vector3 startPosition;               // Where the hand starts: on the next ring.
    public int tutorialNumber;                  // Current step of the tutorial (row of GameManager.targetCoordinates).
    public bool playTutorial;                   // Is the hand moving?
    public GameObject tutorialsPage;            // Tutorials page opened from the settings.

    float moveTime = 1f;                                    // Time the hand takes from the ring to the cell.
    float handDepth = -2f;                                  // The hand is in front of the rings.
    WaitForSeconds pauseTime = new WaitForSeconds(0.5f);    // Pause before the hand moves again.

    /// <summary>
    /// Starts the tutorial from its first step.
    /// </summary>
    public void StartTutorial()
    {
        GameController.instance.gameIsPaused = true;
        tutorialNumber = 0;
        PlayTutorial(tutorialNumber);
    }

    /// <summary>
    /// Shows the step of the tutorial, or ends the tutorial after its last step.
    /// </summary>
    /// <param name="number">Step of the tutorial.</param>
    public void PlayTutorial(int number)
    {
        if (number < GameManager.instance.targetCoordinates.GetLength(0))
        {
            playTutorial = true;
            tutorHand.SetActive(true);
            StopCoroutine("MoveHand");
            StartCoroutine("MoveHand");
        }
        else
        {
            playTutorial = false;
            tutorHand.SetActive(false);
            GameController.instance.tutorialCompleted = true;
            GameManager.instance.exitingTutorial = true;
        }
    }

    /// <summary>
    /// Closes the tutorials page and returns to the settings popup.
    /// </summary>
    public void CloseTutorials()
    {
        tutorialsPage.SetActive(false);
        MenuController.instance.popupSettings.SetActive(true);
        MenuController.instance.currentPopup = "Settings";
    }

    /// <summary>
    /// Moves the hand from the next ring to the target cell again and again.
    /// </summary>
    IEnumerator MoveHand()
    {
        // Wait a frame: when a ring has just been dropped, the next rings move up at the GameManager's update.
        yield return null;

        // The next ring can be picked up.
        GameManager.instance.nextRing[1].GetComponent<CircleCollider2D>().enabled = true;

        startPosition = GameManager.instance.nextRingTransform[1].position;
        startPosition.z = startPosition.z + handDepth;

        int xPos = GameManager.instance.targetCoordinates[tutorialNumber, 0];
        int yPos = GameManager.instance.targetCoordinates[tutorialNumber, 1];
        Vector3 endPosition = GameManager.instance.grids2D[xPos, yPos].transform.position;
        endPosition.z = startPosition.z;

        while (playTutorial)
        {
            float elapsedTime = 0;
            tutorHand.transform.position = startPosition;

            while (elapsedTime < moveTime)
            {
                tutorHand.transform.position = Vector3.Lerp(startPosition, endPosition, (elapsedTime / moveTime));
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            tutorHand.transform.position = endPosition;
            yield return pauseTime;
        }
    }
}
