// Stand-in for the Pixel Crushers Dialogue System's Tools (PixelCrushers.DialogueSystem).
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Tools
    {
        // "#rrggbb" or "#rrggbbaa" (the # is optional) as a Color; white when it cannot be read.
        public static Color WebColor(string colorCode)
        {
            string s = (colorCode ?? string.Empty).Trim().TrimStart('#');
            uint v;
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return Color.white;
            if (s.Length == 6) v = (v << 8) | 0xff;
            return new Color(((v >> 24) & 0xff) / 255f, ((v >> 16) & 0xff) / 255f, ((v >> 8) & 0xff) / 255f, (v & 0xff) / 255f);
        }
    }
}
