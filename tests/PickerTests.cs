using System.Drawing;
using Xunit;

namespace AldaVex.Tests
{
    public class PickerTests
    {
        private static readonly int Purple = Color.FromArgb(129, 64, 144).ToArgb();

        private static Picker Screen(out Color[] picked)
        {
            X.Run("xsetroot", "-solid #814090");
            X.Run("xdotool", "mousemove 300 200");
            Color[] got = { Color.Empty };
            picked = got;
            Picker picker = new Picker(new Settings());
            picker.Picked += c => got[0] = c;
            return picker;
        }

        [Fact]
        public void PickNowGivesTheColorUnderTheCursorAndCancelGivesNone()
        {
            Color[] picked;
            using (Picker picker = Screen(out picked))
            {
                Assert.True(picker.Start(false));
                picker.Cancel();
                Assert.False(picker.Active);
                Assert.True(picked[0].IsEmpty);

                Assert.True(picker.Start(false));
                Assert.True(picker.Active);
                picker.PickNow();
                Assert.False(picker.Active);
                Assert.Equal(Purple, picked[0].ToArgb());
            }
        }

        [Fact]
        public void TheMouseZoomsAndPicks()
        {
            Color[] picked;
            using (Picker picker = Screen(out picked))
            {
                Assert.True(picker.Start(false));
                int zoom = new Settings().ZoomIndex;
                X.Run("xdotool", "click 4");
                Assert.True(X.PumpUntil(() => Settings.Load().ZoomIndex == zoom + 1));
                X.Run("xdotool", "click 1");
                Assert.True(X.PumpUntil(() => !picked[0].IsEmpty));
                Assert.Equal(Purple, picked[0].ToArgb());

                // Started by a press on the tray icon: the release picks.
                picked[0] = Color.Empty;
                X.Run("xdotool", "mousedown 1");
                Assert.True(picker.Start(true));
                X.Run("xdotool", "mouseup 1");
                Assert.True(X.PumpUntil(() => !picked[0].IsEmpty));
                Assert.Equal(Purple, picked[0].ToArgb());
            }
        }
    }
}
