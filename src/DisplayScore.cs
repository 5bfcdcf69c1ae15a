/*
 * On start, reads the coin count, score, high-score flag and best-match count from the GameManager
 * singleton and writes the coin count and score into the text fields. It then shifts the
 * coin-count container by how many digits the count has. If a high score was reached, it shows a
 * badge with a sound half a second later. If there is more than one best match and a best-match
 * save file exists, it shows the replay button.
 */
using UnityEngine;
using TMPro;
using System.IO;

public class DisplayScore : MonoBehaviour
{

	public TextMeshPro currentScoreValue;
	public TextMeshPro currentCoinsValue;
	public SpriteRenderer coinIcon;
	public GameObject coinCountContainer;
	private int currentCoinCount;

	public AudioClip highScoreBadgeSound;

	public GameObject highScoreBadge;

	public GameObject watchBestMatchButton;

	void Start()
	{
		// This copies the int, so the doubling below changes only the value shown here and leaves
		// GameManager's count unchanged.
		currentCoinCount = GameManager.instance.currentCoinCount;

		// double coins if enabled
		if (GameManager.instance.doubleCoins)
		{
			currentCoinCount *= 2;
		}

		currentCoinsValue.text = currentCoinCount.ToString();
		DetermineCoinCountPosition();

		currentScoreValue.text = GameManager.instance.score.ToString();

		if (GameManager.instance.highScoreAchieved)
		{
			// Invoke finds the method by its string name, so renaming ActivateHighScoreBadge
			// without updating this string silently stops the badge from appearing.
			Invoke("ActivateHighScoreBadge", 0.5f);
		}

		// The button needs both a count above one and the save file in persistent storage; either
		// one alone leaves it hidden.
		if (GameManager.instance.bestMatchCount > 1 && File.Exists(Application.persistentDataPath + "/bestMatch.sav"))
		{
			watchBestMatchButton.SetActive(true);
		}
	}

	private void DetermineCoinCountPosition()
	{
		int digitCount;
		Vector3 iconSize = coinIcon.bounds.size;

		// Counts below 0 or at 10000 and above fall through to the else branch and use the
		// five-digit layout.
		if (currentCoinCount >= 0 && currentCoinCount < 10)
		{
			digitCount = 1;
		}
		else if (currentCoinCount >= 10 && currentCoinCount < 100)
		{
			digitCount = 2;
		}
		else if (currentCoinCount >= 100 && currentCoinCount < 1000)
		{
			digitCount = 3;
		}
		else if (currentCoinCount >= 1000 && currentCoinCount < 10000)
		{
			digitCount = 4;
		}
		else
		{
			digitCount = 5;
		}

		// For example, 5 coins gives one digit and moves the container left by 0.7 icon widths,
		// while 250 coins gives three digits and leaves it at the local origin.
		switch (digitCount)
		{
			case 1:
				coinCountContainer.transform.localPosition = new Vector3(-iconSize.x * 0.7F, 0F, -0.5F);
				break;

			case 2:
				coinCountContainer.transform.localPosition = new Vector3(-iconSize.x * 0.35F, 0F, -0.5F);
				break;

			case 3:
				coinCountContainer.transform.localPosition = new Vector3(0F, 0F, 0F);
				break;

			case 4:
				coinCountContainer.transform.localPosition = new Vector3(iconSize.x * 0.35F, 0F, -0.5F);
				break;

			case 5:
				coinCountContainer.transform.localPosition = new Vector3(iconSize.x * 0.7F, 0F, -0.5F);
				break;
		}
	}

	private void ActivateHighScoreBadge()
	{
		highScoreBadge.SetActive(true);
		SoundManager.instance.PlaySingle(highScoreBadgeSound);
	}
}
