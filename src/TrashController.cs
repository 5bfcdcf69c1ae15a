using UnityEngine;

public class TrashController : MonoBehaviour
{
    /// <summary>
    /// Is the trash can's tutorial still to be shown? Saved with the player info.
    /// </summary>
    public bool trashTutorialIsOn;
}
