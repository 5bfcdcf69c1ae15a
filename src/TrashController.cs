using UnityEngine;

/// <summary>
/// Script of the trash can, where the next ring can be thrown away for coins.
/// </summary>
public class TrashController : MonoBehaviour
{
    /// <summary>
    /// Is the trash can's tutorial still to be shown? Saved with the player info.
    /// </summary>
    public bool trashTutorialIsOn;
}
