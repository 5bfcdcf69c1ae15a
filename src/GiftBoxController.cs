using UnityEngine;

public class GiftBoxController : MonoBehaviour {

    public GameObject giftBoxOnImage;           // Gift box we want to show.
    public GameObject giftBoxOffImage;          // Gift box we want to hide.
    public AudioClip giftReadySound;            // When the gift is ready to be opened.
    public AudioClip giftOpenSound;             // When the player opens the gift box.
    public GameObject[] giftPrefabs;            // Look up table for unpacked gifts: [0] the hammer, [k] the brush of colorArray[k].
    public GameObject[] giftPrefabsHD;          // Look up table for opened high definiton gifts (compatible with tablets).
    public GameObject tutorHand;                // Hand shown on the box when the board is full.
    public bool firstGift;                      // Is the next gift the first one (a brush)?
    public bool secondGift;                     // Is the next gift the second one (the hammer)?
    public bool giftUnlockIsFree;               // Is unlocking the next gift free?
    public bool oneLastGift;                    // Is the board full and a last gift offered?
    private GameObject giftToInstantiate;       // Prefab of the gift to open.
    private GameObject gift;                    // Current instantiated gift.

    /// <summary>
    /// Activate the gift box when it is ready to be opened.
    /// </summary>
    public void ActivateGiftBox()
    {
        if (GameManager.instance.thereIsGift)
        {
            GameManager.instance.circularProgressBar.ResetProgressBar();
            giftBoxOffImage.SetActive(false);
            giftBoxOnImage.SetActive(true);
            SoundManager.instance.PlaySingle(giftReadySound);
        }
    }

    /// <summary>
    /// Opens the gift box when the player unlocked the gift.
    /// </summary>
    /// <param name="giftIndex">
    /// Index for the instantiated gift.
    /// </param>
    public void OpenGiftBox(int giftIndex)
    {
        GameManager.instance.giftOpened = true;
        GameManager.instance.giftIndex = giftIndex;
        giftBoxOffImage.SetActive(false);
        giftBoxOnImage.SetActive(false);

        if (GameController.instance.deviceAspectRatio < 1.5)
        {
            giftToInstantiate = giftPrefabsHD[giftIndex];
        }
        else
        {
            giftToInstantiate = giftPrefabs[giftIndex];
        }

        Vector3 spawnPosition = transform.position;
        gift = Instantiate(giftToInstantiate, spawnPosition, Quaternion.identity) as GameObject;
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

    /// <summary>
    /// Chooses the gift to open: the first gift is a brush, the second the hammer, later ones are random.
    /// </summary>
    /// <returns>Index of the gift in giftPrefabs.</returns>
    public int ChooseGift()
    {
        int giftIndex;

        if (firstGift)
        {
            firstGift = false;
            secondGift = true;
            giftIndex = Random.Range(1, giftPrefabs.Length);
        }
        else if (secondGift)
        {
            secondGift = false;
            giftIndex = 0;
        }
        else
        {
            giftIndex = Random.Range(0, giftPrefabs.Length);
        }

        return giftIndex;
    }
}
