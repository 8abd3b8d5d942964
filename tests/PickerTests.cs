using System.Drawing;
using Xunit;

namespace AldaVex.Tests
{
    public class PickerTests
    {
        private static readonly int Purple = Color.FromArgb(129, 64, 144).ToArgb();
        private Color picked = Color.Empty;

        private Picker OverPurple()
        {
            // A solid root window color makes every pixel under the cursor the same purple.
            X.Run("xsetroot", "-solid #814090");
            X.Run("xdotool", "mousemove 300 200");
            Picker picker = new Picker(new Settings());
            picker.Picked += c => picked = c;
            return picker;
        }

        [Fact]
        public void PickNowGivesTheColorUnderTheCursorAndCancelGivesNone()
        {
            using (Picker picker = OverPurple())
            {
                Assert.True(picker.Start(false));
                picker.Cancel();
                Assert.False(picker.Active);
                // Cancel never raises Picked, so picked stays empty.
                Assert.True(picked.IsEmpty);

                Assert.True(picker.Start(false));
                picker.PickNow();
                Assert.False(picker.Active);
                Assert.Equal(Purple, picked.ToArgb());
            }
        }

        [Fact]
        public void TheMouseZoomsAndPicks()
        {
            using (Picker picker = OverPurple())
            {
                Assert.True(picker.Start(false));
                int zoom = new Settings().ZoomIndex;
                // Button 4 is a wheel step up in X, which raises the zoom by one level.
                X.Run("xdotool", "click 4");
                // Zoom saves at once, so a fresh Load sees the new index.
                Assert.True(X.PumpUntil(() => Settings.Load().ZoomIndex == zoom + 1));
                X.Run("xdotool", "click 1");
                Assert.True(X.PumpUntil(() => picked.ToArgb() == Purple));

                // Started by a press on the tray icon: the release picks.
                picked = Color.Empty;
                // Pressed before Start: the hook never sees this press, only the release.
                X.Run("xdotool", "mousedown 1");
                Assert.True(picker.Start(true));
                X.Run("xdotool", "mouseup 1");
                Assert.True(X.PumpUntil(() => picked.ToArgb() == Purple));
            }
        }
    }
}
