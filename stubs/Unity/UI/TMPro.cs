// Stand-in of Unity (TextMeshPro text): not the real engine; only what src/ uses.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Left, Center, Right, BottomLeft, Bottom }

    public class TMP_FontAsset : ScriptableObject { }

    /// <summary>A plain holder of the text and how it is drawn.</summary>
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public Material fontSharedMaterial { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
    }

    /// <summary>Text in the world (not on a canvas).</summary>
    public class TextMeshPro : TMP_Text
    {
        public TMP_FontAsset font { get; set; }
        public bool isOrthographic { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
    }
}
