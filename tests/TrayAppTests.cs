/*
 * Drives the tray app end to end on the X display: it fills the root window with one colour, moves
 * the pointer over it and presses the shortcut twice. It then checks that the colour reaches the
 * settings file and the clipboard.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace AldaVex.Tests
{
    public class TrayAppTests
    {
        [Fact]
        public void ShortcutPressedTwicePicksSavesAndCopies()
        {
            File.Delete(SettingsTests.File);
            // A solid root window means the pixel under the pointer is #2A7F3C.
            X.Run("xsetroot", "-solid #2A7F3C");
            X.Run("xdotool", "mousemove 300 200");
            TrayApp app = new TrayApp();
            try
            {
                X.Run("xdotool", "key alt+grave");
                // Each check polls through PumpUntil so the UI thread can handle the key press.
                Assert.True(X.PumpUntil(() => Application.OpenForms.Count == 1));
                X.Run("xdotool", "key alt+grave");
                Assert.True(X.PumpUntil(() => File.ReadAllText(SettingsTests.File).Contains("Current=#2A7F3C")));
                string saved = File.ReadAllText(SettingsTests.File);
                Assert.Contains("Recent=#2A7F3C", saved);
                Assert.Contains("FirstRun=0", saved);
                Assert.True(X.PumpUntil(() => X.Run("xclip", "-o -selection clipboard") == "#2A7F3C"));
            }
            finally
            {
                // Runs even when an assertion fails, so the app is always ended.
                app.ExitThread();
            }
        }
    }
}
