// Stand-in for TextMeshPro (not its code): text components that hold their text and style; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514, MidlineLeft = 4097, Midline = 4098 }
    public enum FontStyles { Normal = 0, Bold = 1 }
    public class TMP_FontAsset : ScriptableObject { }
    public class TMP_Text : MaskableGraphic
    {
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
    }
    public class TextMeshProUGUI : TMP_Text { }
}
