// Stand-in for TextMesh Pro (namespace TMPro): a text component that keeps its text, with no drawing.
// It is a small replacement written for this project, not TextMesh Pro's code.

using UnityEngine;

namespace TMPro
{
    /// <summary>Text shown in the world; only the text is kept.</summary>
    public class TextMeshPro : MonoBehaviour
    {
        public string text;
    }
}
