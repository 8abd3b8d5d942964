using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AldaVex.Tests
{
    public class SettingsTests
    {
        internal static readonly string File = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AldaVex", "settings.ini");

        private static int[] Rgb(List<Color> colors)
        {
            // Alpha is masked off, so only the RGB values are compared.
            return colors.Select(c => c.ToArgb() & 0xFFFFFF).ToArray();
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            // Starting with no file makes Load report FirstRun.
            System.IO.File.Delete(File);
            Settings s = Settings.Load();
            Assert.True(s.FirstRun);
            s.Hotkey = Keys.P | Keys.Control;
            s.Format = "hsl";
            s.AutoCopy = s.FirstRun = false;
            s.ZoomIndex = 4;
            s.Current = Color.FromArgb(1, 2, 3);
            s.AddRecent(Color.Red);
            s.AddRecent(Color.Blue);
            s.ToggleFavorite(Color.Lime);
            s.Save();

            Settings back = Settings.Load();
            // ShowToast was never set, so true here is its default surviving the round trip.
            Assert.Equal(new object[] { s.Hotkey, "hsl", false, true, 4, false, 0x010203 },
                new object[] { back.Hotkey, back.Format, back.AutoCopy, back.ShowToast, back.ZoomIndex, back.FirstRun, back.Current.ToArgb() & 0xFFFFFF });
            // Newest first: Blue was added last.
            Assert.Equal(new[] { 0x0000FF, 0xFF0000 }, Rgb(back.Recent));
            Assert.Equal(new[] { 0x00FF00 }, Rgb(back.Favorites));
        }

        [Fact]
        public void LoadKeepsDefaultsForWhatItCannotRead()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            // Each line is broken in its own way: unknown format, zoom out of range, non-boolean
            // value, empty key, no "=", short hex, bad tokens, bad key.
            System.IO.File.WriteAllLines(File, new[] { "Format=cmyk", "ZoomIndex=99", "AutoCopy=yes", "=#000000", "Current",
                "Current=#12345", "Recent=#112233  nope #445566=x #445566", "Hotkey=abc" });
            Settings s = Settings.Load();
            // ZoomIndex 99 is clamped to the last level; the other unreadable values keep their
            // defaults.
            Assert.Equal(new object[] { "hex", Settings.ZoomLevels.Length - 1, false, 0x814090, Settings.DefaultHotkey },
                new object[] { s.Format, s.ZoomIndex, s.AutoCopy, s.Current.ToArgb() & 0xFFFFFF, s.Hotkey });
            // Only the tokens that parse as #RRGGBB survive, in their order.
            Assert.Equal(new[] { 0x112233, 0x445566 }, Rgb(s.Recent));
        }

        [Fact]
        public void RecentAndFavoritesStayWithinTheirLimits()
        {
            Settings s = new Settings();
            // MaxRecent + 1 colors push both lists one past their limit.
            for (int i = 0; i <= Settings.MaxRecent; i++)
            {
                s.AddRecent(Color.FromArgb(i, 0, 0));
                s.ToggleFavorite(Color.FromArgb(i, 0, 0));
            }
            // Re-adding 5 moves it to the front instead of duplicating it.
            s.AddRecent(Color.FromArgb(5, 0, 0));
            // Toggling a color that is already a favorite removes it; 16 was never kept, as the
            // list was full.
            s.ToggleFavorite(Color.FromArgb(0, 0, 0));
            // Color 0, the oldest, was dropped, and 5 jumped to the front ahead of 16.
            Assert.Equal(new[] { 5, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 4, 3, 2, 1 }, s.Recent.Select(c => (int)c.R));
            Assert.Equal(Enumerable.Range(1, 15), s.Favorites.Select(c => (int)c.R));
        }
    }
}
