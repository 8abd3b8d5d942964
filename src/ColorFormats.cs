using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace AldaVex
{
    // The copy formats, in menu order. The first one, hex, is also how settings.ini stores colors.
    internal static class ColorFormats
    {
        public static readonly ColorFormat[] All =
        {
            new ColorFormat("hex", "HEX  #814090", c => string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B)),
            new ColorFormat("rgb", "RGB  rgb(129, 64, 144)",
                c => string.Format(CultureInfo.InvariantCulture, "rgb({0}, {1}, {2})", c.R, c.G, c.B)),
            // GetHue, GetSaturation and GetBrightness are the HSL values.
            new ColorFormat("hsl", "HSL  hsl(289, 38%, 41%)",
                c => string.Format(CultureInfo.InvariantCulture, "hsl({0}, {1}%, {2}%)",
                    (int)Math.Round(c.GetHue()) % 360, (int)Math.Round(c.GetSaturation() * 100),
                    (int)Math.Round(c.GetBrightness() * 100))),
        };

        /// <summary>
        /// An unknown id, e.g. from an edited settings.ini, gives the hex format.
        /// </summary>
        public static ColorFormat Find(string id)
        {
            return All.FirstOrDefault(f => f.Id == id) ?? All[0];
        }

        // Reads "#RRGGBB", what the hex format writes; the color is always opaque.
        public static bool TryParse(string text, out Color color)
        {
            color = Color.Empty;
            int rgb;
            if (text.Length != 7 || text[0] != '#'
                || !int.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out rgb))
                return false;
            color = Color.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
            return true;
        }
    }
}
