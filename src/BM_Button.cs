using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Forwards a touch on this object to BM_MenuController.CallMethod, after a shrink-and-restore
/// press effect when buttonObject is set.
/// </summary>
public class BM_Button : MonoBehaviour {
    
    public string methodName;                                       // Method to call after the click.
    public GameObject buttonObject;                                 // Object that has scaling effect. If it is null there is no scaling effect.
    /// <summary>
    /// Created once and reused for every press instead of allocating a new wait each time.
    /// </summary>
    WaitForSeconds waitTime = new WaitForSeconds(0.1f);             // A certain amount of waiting time is necessary so that every effect works sequentially.

    /// <summary>
    /// We listen to the event called On_TouchStart, which allows us to listen to the touch.
    /// </summary>
    private void OnEnable()
    {
        EasyTouch.On_TouchStart += On_TouchStart;
    }

    /// <summary>
    /// We unregister the On_TouchStart function in order to avoid errors after the script is closed or disabled.
    /// </summary>
    private void OnDisable()
    {
        EasyTouch.On_TouchStart -= On_TouchStart;
    }

    /// <summary>
    /// We unregister the On_TouchStart function when the object is destroyed, too.
    /// </summary>
    private void OnDestroy()
    {
        EasyTouch.On_TouchStart -= On_TouchStart;
    }
    
    // When touched by the finger.
    public void On_TouchStart(Gesture gesture)
    {
        // Touched object is the same as the one the script is attached to.
        if (gesture.pickObject == gameObject)
        {
            // If buttonObject is not null, there should be a scaling on that object.
            if (buttonObject != null)
                StartCoroutine(PressButton());
            // If it is null, call the methodName after the click and end everything.
            else
                BM_MenuController.instance.CallMethod(methodName);
        }
    }
    
    // Make the effect on the buttonObject.
    IEnumerator PressButton()
    {
        // Declare two separate vectors; starting value and new scale.
        Vector3 startingScale = buttonObject.transform.localScale;
        // Z stays at 1 so only x and y shrink; the release phase returns to Vector3.one, so the
        // button is expected to rest at unit scale.
        Vector3 newScale = new Vector3(0.9f, 0.9f, 1);

        float elapsedTime = 0;
        float time = 0.05f;

        // Make the scaling by 0.05 seconds.
        while (elapsedTime < time)
        {
            // The loop exits before t reaches 1, so the last frame can stop just short of
            // newScale.
            buttonObject.transform.localScale = Vector3.Lerp(startingScale, newScale, (elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Wait for a while.
        yield return waitTime;

        // Make the scaling above, reverse.
        elapsedTime = 0;
        // The release starts from the exact target rather than the current scale, hiding any
        // shortfall of the first loop.
        startingScale = newScale;
        newScale = Vector3.one;

        // Make the scaling by 0.05 seconds.
        while (elapsedTime < time)
        {
            buttonObject.transform.localScale = Vector3.Lerp(startingScale, newScale, (elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Call the methodName after all these scaling processes are done.
        BM_MenuController.instance.CallMethod(methodName);
    }

}
