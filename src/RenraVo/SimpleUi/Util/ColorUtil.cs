using System;
using System.Globalization;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public static class ColorUtil {
        // "#RRGGBB", "#RRGGBBAA" or the same without '#'; black for anything else.
        public static Color HexToColor(this string hex) {
            var h = (hex ?? "").Trim().TrimStart('#');
            uint v;
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) {
                Log.e("Not a hex color: " + hex);
                return Color.black;
            }
            if (h.Length == 6) v = (v << 8) | 0xFF;
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        // The inverted color (each channel 255 minus it), alpha kept.
        public static Color32 getComplementaryColor32(Color32 c) {
            return new Color32((byte)(255 - c.r), (byte)(255 - c.g), (byte)(255 - c.b), c.a);
        }
    }
}
