using System.Collections.Generic;
using System.Windows.Forms;

namespace AldaVex
{
    internal static class Hotkeys
    {
        // "Ctrl + Shift + P": the modifiers, then the key as the keyboard layout prints it.
        public static string Format(Keys keys)
        {
            List<string> parts = new List<string>();
            if ((keys & Keys.Control) != 0) parts.Add("Ctrl");
            if ((keys & Keys.Alt) != 0) parts.Add("Alt");
            if ((keys & Keys.Shift) != 0) parts.Add("Shift");
            Keys key = keys & Keys.KeyCode;
            // The tilde key is shown as "~", which is how the shortcut is advertised, though its
            // unshifted character is "`" on most layouts.
            if (key == Keys.Oemtilde) parts.Add("~");
            else if (key != Keys.None)
            {
                // The top bit marks a dead key; keys without a printable character use their name.
                uint ch = NativeMethods.MapVirtualKey((uint)key, NativeMethods.MAPVK_VK_TO_CHAR) & 0x7FFFFFFF;
                parts.Add(ch > ' ' ? ((char)ch).ToString() : key.ToString());
            }
            return string.Join(" + ", parts);
        }
    }
}
