using System;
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

        private static Settings LoadFrom(params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllLines(File, lines);
            return Settings.Load();
        }

        [Fact]
        public void SavedSettingsLoadBack()
        {
            System.IO.File.Delete(File);
            Settings s = Settings.Load();
            Assert.Equal(Settings.DefaultHotkey, s.Hotkey);
            Assert.True(s.FirstRun);

            s.Hotkey = Keys.P | Keys.Control | Keys.Shift;
            s.Format = "hsl";
            s.AutoCopy = false;
            s.ZoomIndex = 4;
            s.FirstRun = false;
            s.Current = Color.FromArgb(1, 2, 3);
            s.AddRecent(Color.Red);
            s.AddRecent(Color.Blue);
            s.ToggleFavorite(Color.Lime);
            s.Save();

            Settings back = Settings.Load();
            Assert.Equal(s.Hotkey, back.Hotkey);
            Assert.Equal("hsl", back.Format);
            Assert.False(back.AutoCopy);
            Assert.True(back.ShowToast);
            Assert.Equal(4, back.ZoomIndex);
            Assert.False(back.FirstRun);
            Assert.Equal(s.Current.ToArgb(), back.Current.ToArgb());
            Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Red.ToArgb() }, back.Recent.Select(c => c.ToArgb()));
            Assert.True(back.IsFavorite(Color.Lime));
        }

        [Fact]
        public void LoadKeepsDefaultsForWhatItCannotRead()
        {
            Settings s = LoadFrom("Format=cmyk", "ZoomIndex=99", "AutoCopy=yes", "ShowToast=1", "=#000000", "Current",
                                  "Current=#12345", "Recent=#112233  nope #445566=x #445566", "Hotkey=abc");
            Assert.Equal("hex", s.Format);
            Assert.Equal(Settings.ZoomLevels.Length - 1, s.ZoomIndex);
            Assert.False(s.AutoCopy);
            Assert.True(s.ShowToast);
            Assert.Equal(Color.FromArgb(129, 64, 144).ToArgb(), s.Current.ToArgb());
            Assert.Equal(new[] { 0x112233, 0x445566 }, s.Recent.Select(c => c.ToArgb() & 0xFFFFFF));
            Assert.Equal(Settings.DefaultHotkey, s.Hotkey);
        }

        [Fact]
        public void RecentAndFavoritesStayWithinTheirLimits()
        {
            Settings s = new Settings();
            for (int i = 0; i <= Settings.MaxRecent; i++)
            {
                s.AddRecent(Color.FromArgb(i, 0, 0));
                s.ToggleFavorite(Color.FromArgb(i, 0, 0));
            }
            Assert.Equal(Settings.MaxRecent, s.Recent.Count);
            Assert.Equal(Settings.MaxRecent, s.Recent[0].R);
            s.AddRecent(Color.FromArgb(5, 0, 0));
            Assert.Equal(5, s.Recent[0].R);
            Assert.Equal(Settings.MaxRecent, s.Recent.Count);
            Assert.Equal(1, s.Recent.Count(c => c.R == 5));

            Assert.Equal(Settings.MaxFavorites, s.Favorites.Count);
            Assert.False(s.IsFavorite(Color.FromArgb(Settings.MaxFavorites, 0, 0)));
            s.ToggleFavorite(Color.FromArgb(0, 0, 0));
            Assert.False(s.IsFavorite(Color.Black));
        }
    }
}
