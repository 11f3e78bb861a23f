// Stand-in for TextMeshPro's TMP_Text text component (TMPro).
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// This class is concrete and built on Graphic here, whereas TextMeshPro's TMP_Text is abstract
    /// and built on MaskableGraphic.
    /// </summary>
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
    }
}
