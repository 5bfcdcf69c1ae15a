using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour {

    // Name of the popup that is shown (read by the back button).
    public string currentPopup;

    // Popups of the main scene (the double-coins and game-over popups and the transparent layer are GameManager's).
    public GameObject popupPause;
    public GameObject popupSettings;
    public GameObject popupStore;
    public GameObject popupNotEnoughCoins;
    public GameObject popupSuccess;
    public GameObject popupFailure;
    public GameObject popupRestoreSuccess;
    public GameObject popupRestoreFailure;
    public GameObject popupUnlockGift;

    // Click sound.
    public AudioClip clickSound;

    // Singleton.
    public static MenuController instance = null;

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
        if (methodName != "ClosePopupTutorials")
            SoundManager.instance.PlaySingle(clickSound);

        Invoke(methodName, 0.1f);
    }

    void OpenPopupPause()
    {
        OpenPopup(popupPause, "Pause");
    }

    void OpenPopupNotEnoughCoins()
    {
        OpenPopup(popupNotEnoughCoins, "NotEnoughCoins");
    }

    void ClosePopupPause()
    {
        ClosePopup(popupPause);
    }

    void ClosePopupSettings()
    {
        ClosePopup(popupSettings);
    }

    void ClosePopupStore()
    {
        ClosePopup(popupStore);
    }

    void ClosePopupNotEnoughCoins()
    {
        ClosePopup(popupNotEnoughCoins);
    }

    void ClosePopupSuccess()
    {
        ClosePopup(popupSuccess);
    }

    void ClosePopupFailure()
    {
        ClosePopup(popupFailure);
    }

    void ClosePopupRestoreSuccess()
    {
        ClosePopup(popupRestoreSuccess);
    }

    void ClosePopupRestoreFailure()
    {
        ClosePopup(popupRestoreFailure);
    }

    void Play()
    {
        // GameController sets the board up.
        GameController.instance.gameIsRestarted = true;
    }

    void OpenPopupGift()
    {
        // Nothing to unlock while a gift is out, or when no gift is ready and it is not the last gift.
        if (GameManager.instance.giftOpened)
            return;

        if (!GameManager.instance.thereIsGift && !GameManager.instance.giftBoxController.oneLastGift)
            return;

        OpenPopup(popupUnlockGift, "UnlockGift");
    }

    void UnlockGift()
    {
        GiftBoxController giftBox = GameManager.instance.giftBoxController;

        // Free unlock, or pay for it if the player has enough coins.
        if (giftBox.giftUnlockIsFree)
        {
            giftBox.giftUnlockIsFree = false;
        }
        else if (GameManager.instance.totalCoinCount >= GameManager.instance.unlockGiftPrice)
        {
            GameManager.instance.totalCoinCount = GameManager.instance.totalCoinCount - GameManager.instance.unlockGiftPrice;
            GameManager.instance.UpdateCoinCountText();
        }
        else
        {
            ClosePopup(popupUnlockGift);
            OpenPopupNotEnoughCoins();
            return;
        }

        // The gift is out until it is used (a full board doesn't end the game meanwhile).
        ClosePopup(popupUnlockGift);
        GameManager.instance.thereIsGift = true;
        giftBox.OpenGiftBox(giftBox.ChooseGift());
        SaveLoadManager.SetPlayerInfo();
    }

    void ClosePopupGift()
    {
        ClosePopup(popupUnlockGift);

        // The last gift is given up: the game ends as for a full board.
        GiftBoxController giftBox = GameManager.instance.giftBoxController;
        if (giftBox.oneLastGift)
        {
            giftBox.oneLastGift = false;
            giftBox.tutorHand.SetActive(false);

            GameManager.instance.gameEnded = true;
            GameController.instance.gameInProgress = false;
            GameManager.instance.TurnOffColliders();
            GameManager.instance.Invoke("EndGame", 0.5f);
        }
    }

    void DoubleCoinsYes()
    {
        AdManager.instance.ShowRewardedAd();
    }

    /// <summary>
    /// Closes the double-coins popup and shows the game-over popup.
    /// </summary>
    public void DoubleCoinsNo()
    {
        GameManager.instance.popupDoubleCoins.SetActive(false);
        GameManager.instance.popupGameOver.SetActive(true);
        currentPopup = "GameOver";
        SoundManager.instance.musicSource.Play();
    }

    void Restart()
    {
        // GameController sets a new board up once the scene is loaded.
        GameController.instance.gameIsRestarted = true;
        LoadScene("MainScene");
    }

    void WatchBestMatch()
    {
        PlayerPrefs.SetInt("WatchMatch", 0);
        PlayerPrefs.Save();
        LoadScene("BestMatchScene");
    }

    /// <summary>
    /// Shows the popup over the transparent layer and pauses the game.
    /// </summary>
    /// <param name="popup">Popup to show.</param>
    /// <param name="popupName">Name of the popup for the back button.</param>
    void OpenPopup(GameObject popup, string popupName)
    {
        popup.SetActive(true);
        GameManager.instance.transparentLayer.SetActive(true);
        GameController.instance.gameIsPaused = true;
        currentPopup = popupName;
    }

    /// <summary>
    /// Hides the popup and the transparent layer and resumes the game.
    /// </summary>
    /// <param name="popup">Popup to hide.</param>
    void ClosePopup(GameObject popup)
    {
        popup.SetActive(false);
        GameManager.instance.transparentLayer.SetActive(false);
        GameController.instance.gameIsPaused = false;
        currentPopup = "";
    }

    void LoadScene(string sceneName)
    {
        // Load the scene.
        SceneManager.LoadScene(sceneName);
    }
}
