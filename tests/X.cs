using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share one X display, one settings folder and one clipboard, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AldaVex.Tests
{
    // Helpers for the tests that run on the X display (DISPLAY, with xdotool and xclip installed).
    internal static class X
    {
        public static string Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        // Lets the UI thread handle its messages until the condition holds or time runs out.
        public static bool PumpUntil(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }
    }
}
