using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AldaVex
{
    // Barlow, embedded, so the app looks the same on every machine without installing a font.
    internal static class Fonts
    {
        private static PrivateFontCollection barlow;
        private static bool loaded;

        public static Font Ui(FontStyle style)
        {
            if (!loaded)
            {
                loaded = true;
                try
                {
                    PrivateFontCollection fonts = new PrivateFontCollection();
                    Add(fonts, "AldaVex.Barlow-Regular.ttf");
                    Add(fonts, "AldaVex.Barlow-Bold.ttf");
                    // Measured once: a font that GDI+ can't measure (libgdiplus with a private font)
                    // would break every layout, so it counts as not loaded.
                    new Font(fonts.Families[0], 10f).GetHeight();
                    barlow = fonts;
                }
                catch (Exception) { }
            }
            return barlow != null ? new Font(barlow.Families[0], 10f, style) : new Font(SystemFonts.MessageBoxFont, style);
        }

        private static void Add(PrivateFontCollection fonts, string resource)
        {
            byte[] data;
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                data = new byte[s.Length];
                s.Read(data, 0, data.Length);
            }
            // The memory is never freed: both the collection and GDI read it for as long as the
            // app runs. GDI needs its own registration for controls that draw text through it.
            IntPtr mem = Marshal.AllocCoTaskMem(data.Length);
            Marshal.Copy(data, 0, mem, data.Length);
            uint count;
            NativeMethods.AddFontMemResourceEx(mem, (uint)data.Length, IntPtr.Zero, out count);
            fonts.AddMemoryFont(mem, data.Length);
        }
    }
}
