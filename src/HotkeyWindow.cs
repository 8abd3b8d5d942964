using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AldaVex
{
    // A hidden window that owns the global shortcuts and receives their WM_HOTKEY.
    internal sealed class HotkeyWindow : NativeWindow, IDisposable
    {
        private readonly List<int> ids = new List<int>();

        public event Action<int> Pressed;

        public HotkeyWindow()
        {
            // Mono's CreateHandle fails on a null caption.
            CreateHandle(new CreateParams { Caption = "" });
        }

        // False when the combination is taken, e.g. by another program.
        public bool Register(int id, Keys keys, bool repeat)
        {
            uint mods = repeat ? 0 : NativeMethods.MOD_NOREPEAT;
            if ((keys & Keys.Alt) != 0) mods |= NativeMethods.MOD_ALT;
            if ((keys & Keys.Control) != 0) mods |= NativeMethods.MOD_CONTROL;
            if ((keys & Keys.Shift) != 0) mods |= NativeMethods.MOD_SHIFT;
            if (!NativeMethods.RegisterHotKey(Handle, id, mods, (uint)(keys & Keys.KeyCode))) return false;
            ids.Add(id);
            return true;
        }

        public void UnregisterAll()
        {
            foreach (int id in ids) NativeMethods.UnregisterHotKey(Handle, id);
            ids.Clear();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_HOTKEY && Pressed != null) Pressed((int)m.WParam);
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            UnregisterAll();
            // Mono's DestroyHandle throws for a window that belongs to no control; there the
            // handle is only released.
            try { DestroyHandle(); }
            catch (InvalidCastException) { ReleaseHandle(); }
        }
    }
}
