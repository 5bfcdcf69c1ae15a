/*
 * Keeps one GameController alive across scene loads. Awake loads player info, measures the
 * camera's world size, the screen diagonal and the aspect ratio, and labels the device as a phone
 * or tablet. Each frame, Update runs a pending restart and handles the Android back button. On the
 * back button it closes the open popup, quits from the home screen or opens pause in MainScene,
 * and leaves BestMatchScene for MainScene. RestartGame builds the normal or tutorial board through
 * GameManager and hides the home screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
	public static GameController instance = null;

	public bool gameIsRestarted;
	public bool gameInProgress;
	public bool gameIsPaused;
	public bool tutorialCompleted;

	public bool gameIsNew = true;
	public bool firstGame = true;
	public string deviceType = "phone";

	private int baseTabletHeight = 1280;

	private float tempTime;
	private float lastBackButtonPressTime;

	public Vector2 worldSize;
	public float deviceDiagonalSizeInInches;
	public double deviceAspectRatio;

	private Scene currentScene;
	private string sceneName;

	void Awake()
	{
		// Any later copy, for example one loaded again with a scene, is destroyed, and the return
		// stops it from repeating the setup below.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		else if (instance != this)
		{
			Destroy(gameObject);
			return;
		}

		SaveLoadManager.GetPlayerInfo();

		worldSize = GetWorldSize();
		deviceDiagonalSizeInInches = DeviceDiagonalSizeInInches();
		deviceAspectRatio = DeviceAspectRatio();

		// The ratio is height over width, so an 800x1280 screen gives 1.6 with height 1280 and
		// counts as a tablet, while 1080x1920 gives about 1.78 and stays a phone.
		if (deviceAspectRatio <= 1.6F && Screen.height >= baseTabletHeight)
		{
			deviceType = "tablet";
		}

		// Squarer screens are tablets at any resolution; for example, 1536x2048 gives about 1.33.
		if (deviceAspectRatio < 1.5)
		{
			deviceType = "tablet";
		}
	}

	void Update()
	{
		// restart game
		if (gameIsRestarted)
		{
			RestartGame();
		}

		// android back button
		if (Application.platform == RuntimePlatform.Android && Input.GetKey(KeyCode.Escape))
		{
			// GetKey is true on every frame the key is held, and each such frame refreshes the
			// timestamp. Frames less than 0.5 s apart therefore return early, so a held key acts
			// once, and a new press acts only after a 0.5 s gap.
			tempTime = lastBackButtonPressTime;
			lastBackButtonPressTime = Time.time;

			if (lastBackButtonPressTime - tempTime < 0.5F)
			{
				return;
			}

			currentScene = SceneManager.GetActiveScene();
			sceneName = currentScene.name;

			// main scene
			if (sceneName == "MainScene")
			{
				// if isPaused, close current window
				if (gameIsPaused)
				{
					// Each popup name maps to the MenuController method that closes it; a name not
					// listed here does nothing.
					switch (MenuController.instance.currentPopup)
					{
						case "Pause":
							MenuController.instance.CallMethod("ClosePopupPause");
							break;

						case "Settings":
							MenuController.instance.CallMethod("ClosePopupSettings");
							break;

						case "Store":
							MenuController.instance.CallMethod("ClosePopupStore");
							break;

						case "UnlockGift":
							MenuController.instance.CallMethod("ClosePopupGift");
							break;

						case "NotEnoughCoins":
							MenuController.instance.CallMethod("ClosePopupNotEnoughCoins");
							break;

						case "Success":
							MenuController.instance.CallMethod("ClosePopupSuccess");
							break;

						case "Failure":
							MenuController.instance.CallMethod("ClosePopupFailure");
							break;

						case "RestoreSuccess":
							MenuController.instance.CallMethod("ClosePopupRestoreSuccess");
							break;

						case "RestoreFailure":
							MenuController.instance.CallMethod("ClosePopupRestoreFailure");
							break;

						case "DoubleCoins":
							MenuController.instance.CallMethod("DoubleCoinsNo");
							break;
						case "GameOver":
							MenuController.instance.CallMethod("Restart");
							break;

						case "SettingTutorials":
							GameManager.instance.tutorial.CloseTutorials();
							break;
					}
				}
				else
				{
					// if on home screen, quit
					if (GameManager.instance.home.activeInHierarchy)
					{
						Application.Quit();
					}

					// else open pause window
					else
					{
						MenuController.instance.CallMethod("OpenPopupPause");
					}
				}
			}

			// best match scene
			else if (sceneName == "BestMatchScene")
			{
				// WatchMatch is cleared and saved before loading MainScene, so returning there
				// does not start the replay again.
				PlayerPrefs.SetInt("WatchMatch", 0);
				PlayerPrefs.Save();
				SceneManager.LoadScene("MainScene");
			}
		}
	}

	public void RestartGame()
	{
		// return if there is no home screen
		GameObject home = GameManager.instance.home;
		// Returning here leaves gameIsRestarted set, so Update retries the restart every frame
		// until a home screen exists.
		if (home == null)
		{
			return;
		}

		// setup game
		if (instance.tutorialCompleted)
		{
			GameManager.instance.SetupBoard();
		}
		else
		{
			GameManager.instance.SetupTutorialBoard();
		}

		// hide home screen
		home.SetActive(false);

		// update flags
		gameIsRestarted = false;
		gameInProgress = true;
	}

	public static Vector2 GetWorldSize()
	{
		// orthographicSize is half the visible height, so a size of 5 on a 1080x1920 screen gives
		// a world height of 10 and a width of 5.625.
		float worldSizeY = Camera.main.orthographicSize * 2F;
		float worldSizeX = worldSizeY * Screen.width / Screen.height;

		Vector2 worldSize = new Vector2(worldSizeX, worldSizeY);
		return worldSize;
	}

	public static float DeviceDiagonalSizeInInches()
	{
		float screenWidth = Screen.width / Screen.dpi;
		float screenHeight = Screen.height / Screen.dpi;
		float diagonalSize = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));

		return diagonalSize;
	}

	public static double DeviceAspectRatio()
	{
		double deviceAspectRatio = (double)Screen.height / Screen.width;
		return deviceAspectRatio;
	}
}
