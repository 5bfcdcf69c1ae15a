using UnityEngine;
using UnityEngine.SceneManagement;

public class BM_MenuController : MonoBehaviour {

    // Popup that is shown in the menu.
    public GameObject menuPopup;

    // Layer that makes the screen non-interractibe when popup is shown.
    public GameObject transparentLayer;

    // Click sound.
    public AudioClip clickSound;

    // Singleton.
    public static BM_MenuController instance = null;

    public void Awake()
    {
        // If instance isn't set, set this as instance.
        if (instance == null)
        {
            instance = this;
        }
        // Else if instance is different from this, destroy this.
        else if (instance != this)
        {
            Destroy(gameObject);
        }
	}
    
    /// <summary>
    /// With the methodName, call the desired function.
    /// </summary>
    /// <param name="methodName">Name of the method.</param>
    public void CallMethod(string methodName)
    {
        // Closing the tutorials popup is the only call that plays no click sound.
        if (methodName != "ClosePopupTutorials")
            SoundManager.instance.PlaySingle(clickSound);

        // Invoke resolves the name on this class at runtime, so methodName must match a method
        // here exactly; it runs 0.1 s after the sound starts.
        Invoke(methodName, 0.1f);
    }

    void ShareVideo()
    {
    }

    void ConnectToLeaderBoards()
    {
        // Show leaderboards in the plugin (No leaderboard means, it shows all of them.)
        GameServicesManager.instance.ShowLeaderboards();
    }

    void Play()
    {
        // If the match is not being watched yet, remove the popup and start watching.
        if (!BestmatchPlayer.instance.watchMatch)
        {
            BestmatchPlayer.instance.RemovePopupMenu();
            BestmatchPlayer.instance.watchMatch = true;
        }
        // Otherwise, reload the match scene in watch mode.
        else
        {
            // Saved to disk before the reload so the reloaded scene can read watch mode.
            PlayerPrefs.SetInt("WatchMatch", 1);
			PlayerPrefs.Save ();
            LoadScene("BestMatchScene");
        }
    }

    void RestartGame()
    {
        // Showing an interstitial ad after restart if they want to.
        if (GameManager.instance.showAds)
        {
            // ShowInterstitial shows only if an ad is loaded; the scene loads next either way.
            AdManager.instance.ShowInterstitial();
        }
        
        PlayerPrefs.SetInt("WatchMatch", 0);
        LoadScene("MainScene");
    }

    void LoadScene(string sceneName)
    {
        // Load the game scene.
        SceneManager.LoadScene(sceneName);
    }

}
