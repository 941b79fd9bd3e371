// Stand-in for TextMeshPro, which ships with the Unity engine: labels keep their text, font and
// style; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, TopRight }

    public enum TextWrappingModes { NoWrap, Normal }

    public sealed class TMP_FontAsset : Object
    {
        public Material material { get; set; }
    }

    public static class TMP_Settings
    {
        /// <summary>Null, as in a build that ships without TextMeshPro's settings.</summary>
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public bool richText { get; set; } = true;
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
    }
}
