using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AldaVex
{
    // The eyedropper: freezes the screen, shows a magnifier at the cursor and hands back the pixel.
    internal sealed class Picker : IDisposable
    {
        private readonly Settings settings;
        // Kept in a field: the hook calls this delegate, so the GC must not collect it.
        private readonly NativeMethods.LowLevelMouseProc hookProc;
        private Bitmap shot;
        private Rectangle screen;
        private Form window;
        private IntPtr hook;
        private bool buttonHeld;

        public event Action<Color> Picked;

        public Picker(Settings settings)
        {
            this.settings = settings;
            hookProc = OnMouse;
        }

        public bool Active { get { return window != null; } }

        /// <summary>
        /// With buttonHeld the left button is already down (a press on the tray icon), so its
        /// release picks; otherwise a click does. False, with nothing left behind, when the screen
        /// can't be copied or the mouse hook can't be installed.
        /// </summary>
        public bool Start(bool buttonHeld)
        {
            if (Active) return true;
            this.buttonHeld = buttonHeld;
            // The screen is copied once, before the window covers it; the pick reads this copy.
            screen = SystemInformation.VirtualScreen;
            if (shot != null) shot.Dispose();
            shot = new Bitmap(screen.Width, screen.Height, PixelFormat.Format32bppArgb);
            bool copied;
            using (Graphics g = Graphics.FromImage(shot))
            {
                IntPtr dest = g.GetHdc(), src = NativeMethods.GetDC(IntPtr.Zero);
                copied = NativeMethods.BitBlt(dest, 0, 0, screen.Width, screen.Height, src, screen.X, screen.Y,
                                              NativeMethods.SRCCOPY | NativeMethods.CAPTUREBLT);
                NativeMethods.ReleaseDC(IntPtr.Zero, src);
                g.ReleaseHdc(dest);
            }
            if (copied)
                hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE_LL, hookProc, NativeMethods.GetModuleHandle(null), 0);
            if (hook == IntPtr.Zero)
            {
                shot.Dispose();
                shot = null;
                return false;
            }

            window = new Overlay
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Bounds = screen,
                TopMost = true,
                ShowInTaskbar = false,
                Cursor = Cursors.Cross,
            };
            window.Paint += OnPaint;
            window.MouseMove += delegate { window.Invalidate(); };
            window.KeyDown += OnKeyDown;
            window.Show();
            window.Activate();
            return true;
        }

        public void PickNow()
        {
            if (!Active) return;
            NativeMethods.POINT p;
            NativeMethods.GetCursorPos(out p);
            Color color = Color.FromArgb(255, shot.GetPixel(p.X - screen.X, p.Y - screen.Y));
            End();
            if (Picked != null) Picked(color);
        }

        public void Cancel()
        {
            if (Active) End();
        }

        private void End()
        {
            NativeMethods.UnhookWindowsHookEx(hook);
            hook = IntPtr.Zero;
            window.Close();
            window = null;
        }

        public void Dispose()
        {
            Cancel();
            if (shot != null) shot.Dispose();
            shot = null;
        }

        // Runs on the hook's thread: it only reads the event and hands the work to the UI thread.
        // The button and wheel events are swallowed while picking; the rest goes on.
        private IntPtr OnMouse(int code, IntPtr wParam, IntPtr lParam)
        {
            Form w = window;
            int msg = (int)wParam;
            MethodInvoker work = null;
            if (code < 0 || w == null) return NativeMethods.CallNextHookEx(hook, code, wParam, lParam);
            if (msg == (buttonHeld ? NativeMethods.WM_LBUTTONUP : NativeMethods.WM_LBUTTONDOWN)) work = PickNow;
            else if (msg == NativeMethods.WM_RBUTTONDOWN) work = Cancel;
            else if (msg == NativeMethods.WM_MOUSEWHEEL)
            {
                var data = (NativeMethods.MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MSLLHOOKSTRUCT));
                int step = (short)(data.mouseData >> 16) > 0 ? 1 : -1;
                work = delegate { Zoom(step); };
            }
            else if (msg != NativeMethods.WM_LBUTTONDOWN && msg != NativeMethods.WM_LBUTTONUP && msg != NativeMethods.WM_RBUTTONUP)
                return NativeMethods.CallNextHookEx(hook, code, wParam, lParam);
            // The window may close between the check above and this call.
            try { if (work != null) w.BeginInvoke(work); }
            catch (InvalidOperationException) { }
            return (IntPtr)1;
        }

        private void Zoom(int step)
        {
            settings.ZoomIndex = Math.Max(0, Math.Min(Settings.ZoomLevels.Length - 1, settings.ZoomIndex + step));
            settings.Save();
            if (window != null) window.Invalidate();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            NativeMethods.POINT p;
            NativeMethods.GetCursorPos(out p);
            switch (e.KeyCode)
            {
                case Keys.Escape: Cancel(); return;
                case Keys.Left: p.X--; break;
                case Keys.Right: p.X++; break;
                case Keys.Up: p.Y--; break;
                case Keys.Down: p.Y++; break;
                default: return;
            }
            NativeMethods.SetCursorPos(p.X, p.Y);
            window.Invalidate();
        }

        // The frozen screen, and beside the cursor the magnifier with the pixel to pick marked.
        private void OnPaint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.DrawImageUnscaled(shot, 0, 0);
            NativeMethods.POINT p;
            NativeMethods.GetCursorPos(out p);
            uint dpi, dpiY;
            if (NativeMethods.GetDpiForMonitor(NativeMethods.MonitorFromPoint(p, NativeMethods.MONITOR_DEFAULTTONEAREST),
                                               0, out dpi, out dpiY) != 0) dpi = 96;
            int zoom = Settings.ZoomLevels[settings.ZoomIndex];
            int cells = (int)(160 * dpi / 96) / zoom | 1;   // odd, so one pixel sits in the middle
            int size = cells * zoom, x = p.X - screen.X, y = p.Y - screen.Y;
            // Below and right of the cursor, flipped near the right and bottom edges.
            int left = x + 24 + size > screen.Width ? x - 24 - size : x + 24;
            int top = y + 24 + size > screen.Height ? y - 24 - size : y + 24;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(shot, new Rectangle(left, top, size, size), x - cells / 2, y - cells / 2, cells, cells, GraphicsUnit.Pixel);
            g.PixelOffsetMode = PixelOffsetMode.Default;
            g.DrawRectangle(Pens.Black, left - 1, top - 1, size + 1, size + 1);
            g.DrawRectangle(Pens.White, left + cells / 2 * zoom - 1, top + cells / 2 * zoom - 1, zoom + 1, zoom + 1);
        }

        // Double-buffered, so the magnifier doesn't flicker as it follows the cursor.
        private sealed class Overlay : Form
        {
            public Overlay() { DoubleBuffered = true; }
        }
    }
}
