// Stands in for TextMesh Pro's text (TMPro.TMP_Text, TextMeshProUGUI, FontStyles): it holds its text and
// style; its preferred width is measured from the text at half the font size a character.
using System;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public FontStyles fontStyle { get; set; }
        const float fontSize = 36;
        public float preferredWidth
        {
            get
            {
                float widest = 0;
                foreach (var line in (text ?? "").Split('\n')) widest = Math.Max(widest, line.Length * fontSize * 0.5f);
                return widest;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
