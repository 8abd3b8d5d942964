/*
 * Keeps the user's preferences and the recent and favorite color lists, read from and written to a
 * plain key=value text file in the roaming application data folder. Load starts from the field
 * defaults and lets each recognised line overwrite one field through Apply. Unknown keys, lines
 * without a key and unparsable values therefore leave the defaults in place, and an exception
 * partway through keeps whatever was already applied. Save writes every field back under the same
 * key names, with colors as space-separated hex strings that ReadColors splits again. Both color
 * lists compare colors by ARGB value and hold at most 16 entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace AldaVex
{
    // Preferences kept in %APPDATA%\AldaVex\settings.ini: "chave=valor", um por linha.
    internal sealed class Settings
    {
        /// <summary>
        /// Modifiers and key code travel together in one Keys value, which is stored in the file as
        /// its integer.
        /// </summary>
        public Keys Hotkey = Keys.Oemtilde | Keys.Alt;   // Alt + ~
        public string Format = "hex";
        public bool AutoCopy = true;
        public bool ShowToast = true;
        /// <summary>
        /// This is an index into ZoomLevels, not a factor: 2 selects 8.
        /// </summary>
        public int ZoomIndex = 2;                        // 8x
        public Color Current = Color.FromArgb(129, 64, 144);
        public bool FirstRun = true;

        /// <summary>
        /// Newest first; AddRecent keeps it free of ARGB duplicates.
        /// </summary>
        public readonly List<Color> Recent = new List<Color>();
        public readonly List<Color> Favorites = new List<Color>();

        public const int MaxRecent = 16;
        public const int MaxFavorites = 16;
        public const Keys DefaultHotkey = Keys.Oemtilde | Keys.Alt;
        public static readonly int[] ZoomLevels = { 4, 6, 8, 12, 16, 24 };

        /// <summary>
        /// The file is %APPDATA%\AldaVex\settings.ini. Load treats a missing folder or file as all
        /// defaults, and Save creates the folder first.
        /// </summary>
        private static string Dir => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AldaVex");
        private static string FilePath => Path.Combine(Dir, "settings.ini");

        public ColorFormat CurrentFormat => ColorFormats.Find(Format);

        public void AddRecent(Color color)
        {
            // Removing an equal color first moves it to the front instead of duplicating it: [A,
            // B, C] plus B gives [B, A, C]. A 17th entry drops the oldest.
            Recent.RemoveAll(c => c.ToArgb() == color.ToArgb());
            Recent.Insert(0, color);
            if (Recent.Count > MaxRecent) Recent.RemoveRange(MaxRecent, Recent.Count - MaxRecent);
        }

        public bool IsFavorite(Color color) => Favorites.Any(c => c.ToArgb() == color.ToArgb());

        public void ToggleFavorite(Color color)
        {
            // A full list ignores new favorites without any message, but removal works at any
            // size.
            if (IsFavorite(color)) Favorites.RemoveAll(c => c.ToArgb() == color.ToArgb());
            else if (Favorites.Count < MaxFavorites) Favorites.Add(color);
        }

        // ---- Read / write ----

        public static Settings Load()
        {
            Settings s = new Settings();
            try
            {
                if (!File.Exists(FilePath)) return s;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    // eq <= 0 skips lines with no '=' or an empty key such as "=x". Only the first
                    // '=' splits, so a value may contain more of them.
                    if (eq <= 0) continue;
                    s.Apply(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                }
            }
            catch (Exception)
            {
                // A broken file just means we start from the defaults.
            }
            return s;
        }

        private void Apply(string key, string value)
        {
            // Unknown keys are ignored. A repeated key overrides the earlier line, and a repeated
            // color list replaces the earlier one because ReadColors clears it first.
            switch (key)
            {
                case "Hotkey":
                    int k;
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out k))
                        Hotkey = (Keys)k;
                    break;
                // The Id that ColorFormats.Find returns is kept, not the raw text from the file.
                case "Format": Format = ColorFormats.Find(value).Id; break;
                // Only the exact text "1" counts as true, so "true" reads as false.
                case "AutoCopy": AutoCopy = value == "1"; break;
                case "ShowToast": ShowToast = value == "1"; break;
                case "ZoomIndex":
                    int z;
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out z))
                        ZoomIndex = Math.Max(0, Math.Min(ZoomLevels.Length - 1, z));
                    break;
                case "FirstRun": FirstRun = value == "1"; break;
                case "Current":
                    Color c; if (ColorFormats.TryParse(value, out c)) Current = c;
                    break;
                case "Recent": ReadColors(value, Recent, MaxRecent); break;
                case "Favorites": ReadColors(value, Favorites, MaxFavorites); break;
            }
        }

        private static void ReadColors(string value, List<Color> list, int max)
        {
            list.Clear();
            // Unparsable tokens are skipped without using up a slot. Tokens beyond max are
            // dropped, so 20 valid colors keep the first 16.
            foreach (string part in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Color c;
                if (list.Count < max && ColorFormats.TryParse(part, out c)) list.Add(c);
            }
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Dir);
                // An empty list writes "Recent=", which reads back as an empty list.
                File.WriteAllLines(FilePath, new[]
                {
                    "Hotkey=" + ((int)Hotkey).ToString(CultureInfo.InvariantCulture),
                    "Format=" + Format,
                    "AutoCopy=" + (AutoCopy ? "1" : "0"),
                    "ShowToast=" + (ShowToast ? "1" : "0"),
                    "ZoomIndex=" + ZoomIndex.ToString(CultureInfo.InvariantCulture),
                    "FirstRun=" + (FirstRun ? "1" : "0"),
                    "Current=" + Hex(Current),
                    "Recent=" + string.Join(" ", Recent.Select(Hex)),
                    "Favorites=" + string.Join(" ", Favorites.Select(Hex)),
                });
            }
            catch (Exception)
            {
                // Not being able to save preferences never breaks the app itself.
            }
        }

        /// <summary>
        /// The file always stores hex, whatever Format the user chose for copying.
        /// </summary>
        private static string Hex(Color c) { return ColorFormats.Find("hex").Write(c); }
    }
}
