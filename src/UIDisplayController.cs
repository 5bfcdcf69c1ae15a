using UnityEngine;
using TMPro;

public class UIDisplayController : MonoBehaviour
{
    public TextMeshPro coinCountText;           // Coins of the player.

    void Start()
    {
        UpdateCoinCountText();
    }

    /// <summary>
    /// Shows the player's total coin count.
    /// </summary>
    public void UpdateCoinCountText()
    {
        coinCountText.text = GameManager.instance.totalCoinCount.ToString();
    }
}
