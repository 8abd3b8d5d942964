using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace AldaVex.Tests
{
    public class PartsTests
    {
        [Fact]
        public void FormatsWriteAndHexReadsBack()
        {
            Color c = Color.FromArgb(129, 64, 144);
            Assert.Equal("#814090", ColorFormats.Find("hex").Write(c));
            Assert.Equal("rgb(129, 64, 144)", ColorFormats.Find("rgb").Write(c));
            Assert.Equal("hsl(289, 38%, 41%)", ColorFormats.Find("hsl").Write(c));
            // An unknown id falls back to hex instead of failing.
            Assert.Equal("hex", ColorFormats.Find("cmyk").Id);

            Color back;
            Assert.True(ColorFormats.TryParse("#814090", out back));
            Assert.Equal(c.ToArgb(), back.ToArgb());
            // Six hex digits after the # are required; five fail, and so does text without the #.
            Assert.False(ColorFormats.TryParse("#81409", out back));
            Assert.False(ColorFormats.TryParse("814090", out back));
        }

        [Fact]
        public void HotkeyText()
        {
            Assert.Equal("Alt + ~", Hotkeys.Format(Keys.Oemtilde | Keys.Alt));
            Assert.Equal("Ctrl + Shift + P", Hotkeys.Format(Keys.P | Keys.Control | Keys.Shift));
            Assert.Equal("Alt + F9", Hotkeys.Format(Keys.F9 | Keys.Alt));
        }

        [Fact]
        public void ShortcutIsTakenOnceAndItsPressArrives()
        {
            using (HotkeyWindow first = new HotkeyWindow(), second = new HotkeyWindow())
            {
                int pressed = 0;
                first.Pressed += id => pressed = id;
                // A second window can't take the same combination, since registrations are
                // system-wide.
                Assert.True(first.Register(7, Keys.F9 | Keys.Control, false));
                Assert.False(second.Register(1, Keys.F9 | Keys.Control, false));
                X.Run("xdotool", "key ctrl+F9");
                // The id given to Register is what Pressed reports.
                Assert.True(X.PumpUntil(() => pressed == 7));
            }
        }

        [Fact]
        public void CopiedTextReachesTheClipboard()
        {
            // The é checks that the text goes through as UTF-16 and not only as ASCII.
            Assert.True(ClipboardText.Set("hsl(289, 38%, 41%) é"));
            Assert.True(X.PumpUntil(() => X.Run("xclip", "-o -selection clipboard") == "hsl(289, 38%, 41%) é"));
        }

        [Fact]
        public void AutostartTurnsOnAndOff()
        {
            Autostart.Set(true);
            Assert.True(Autostart.IsEnabled);
            // Set(false) comes last, so the test ends with autostart off.
            Autostart.Set(false);
            Assert.False(Autostart.IsEnabled);
        }
    }
}
