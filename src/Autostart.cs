using System.Windows.Forms;
using Microsoft.Win32;

namespace AldaVex
{
    // AldaVex starts together with Windows through the per-user Run key, so
    // no administrator rights are needed to turn it on or off.
    internal static class Autostart
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// True whenever a value named AldaVex exists, whatever path it points to.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                    return key != null && key.GetValue("AldaVex") != null;
            }
        }

        public static void Set(bool enabled)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // Quoted so a path with spaces still runs as a single command. Deleting with false
                // raises no error when the value is already gone.
                if (enabled) key.SetValue("AldaVex", "\"" + Application.ExecutablePath + "\"");
                else key.DeleteValue("AldaVex", false);
            }
        }
    }
}
