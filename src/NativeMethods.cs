using System;
using System.Runtime.InteropServices;

namespace AldaVex
{
    /// <summary>
    /// These signatures and struct layouts must match the Win32 declarations exactly, or calls read
    /// wrong memory.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// WM_HOTKEY carries the id given to RegisterHotKey in wParam. WM_DPICHANGED arrives when a
        /// window's monitor DPI changes.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        public const int WM_DPICHANGED = 0x02E0;
        public const uint MOD_ALT = 0x0001;
        public const uint MOD_CONTROL = 0x0002;
        public const uint MOD_SHIFT = 0x0004;
        /// <summary>
        /// With MOD_NOREPEAT, holding the combination down sends a single WM_HOTKEY instead of
        /// repeats.
        /// </summary>
        public const uint MOD_NOREPEAT = 0x4000;

        /// <summary>
        /// A global low-level mouse hook. Its callback runs on the thread that installed it, and
        /// that thread must keep pumping messages.
        /// </summary>
        public const int WH_MOUSE_LL = 14;
        /// <summary>
        /// These arrive as wParam in the hook callback, with the details in MSLLHOOKSTRUCT.
        /// </summary>
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        /// <summary>
        /// The wheel delta is in the high word of MSLLHOOKSTRUCT.mouseData, signed, in steps of 120
        /// per notch.
        /// </summary>
        public const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// CAPTUREBLT is OR'ed with SRCCOPY so layered windows are included in the screen copy.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020;
        public const int CAPTUREBLT = 0x40000000;

        /// <summary>
        /// The clipboard needs null-terminated UTF-16 in GMEM_MOVEABLE memory. Once
        /// SetClipboardData succeeds the system owns that memory, so GlobalFree is only for
        /// failures.
        /// </summary>
        public const uint CF_UNICODETEXT = 13;
        public const uint GMEM_MOVEABLE = 0x0002;

        /// <summary>
        /// Returns the nearest monitor even for a point that lies outside every monitor.
        /// </summary>
        public const uint MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// MapVirtualKey with this mode returns the unshifted character, or 0 when the key has
        /// none.
        /// </summary>
        public const uint MAPVK_VK_TO_CHAR = 2;

        // ---- user32 ----

        public delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Two 32-bit ints, matching the Win32 POINT. MonitorFromPoint takes it by value. In
        /// MSLLHOOKSTRUCT the IntPtr field makes the size differ between 32-bit and 64-bit
        /// processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int X, Y; }

        // low-level mouse hook data (WH_MOUSE_LL lParam)
        [StructLayout(LayoutKind.Sequential)]
        public struct MSLLHOOKSTRUCT { public POINT pt; public uint mouseData, flags, time; public IntPtr dwExtraInfo; }

        // SetWindowsHookEx: installing the mouse hook the picker runs on.
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        // UnhookWindowsHookEx: removing the picker's mouse hook.
        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        // CallNextHookEx: passing the mouse hook's event on.
        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        // GetModuleHandle: looking up this app's handle for the mouse hook.
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        // GetCursorPos: reading the mouse position, screen coordinates.
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);

        // SetCursorPos: moving the mouse.
        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        // GetDC: the screen's device context, for taking screenshots.
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        // ReleaseDC: handing a screen device context back.
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        // BitBlt: copying between device contexts.
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int x, int y, int cx, int cy,
                                         IntPtr hdcSrc, int x1, int y1, int rop);

        // MonitorFromPoint: which monitor a screen point is on.
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        // ---- shcore ----

        // GetDpiForMonitor: a monitor's DPI scale.
        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

        // ---- user32 (keyboard) ----

        // MapVirtualKey: identifies a keyboard key.
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint MapVirtualKey(uint uCode, uint uMapType);

        // ---- user32 (clipboard) ----

        // OpenClipboard: taking the clipboard before writing to it.
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool OpenClipboard(IntPtr hWndNewOwner);

        // CloseClipboard: releasing the clipboard.
        [DllImport("user32.dll")]
        public static extern bool CloseClipboard();

        // EmptyClipboard: clearing what the clipboard holds.
        [DllImport("user32.dll")]
        public static extern bool EmptyClipboard();

        // SetClipboardData: placing data on the clipboard.
        [DllImport("user32.dll")]
        public static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        // ---- kernel32 ----

        // GlobalAlloc: allocating the clipboard's global memory.
        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

        // GlobalLock: locking global memory to write to it.
        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        // GlobalUnlock: releasing a lock on global memory.
        [DllImport("kernel32.dll")]
        public static extern bool GlobalUnlock(IntPtr hMem);

        // GlobalFree: freeing the global memory if something goes wrong.
        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        // ---- gdi32 ----

        // AddFontMemResourceEx: installing the in-memory fonts for the process (no install needed).
        [DllImport("gdi32.dll")]
        public static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, out uint pcFonts);

        // ---- user32 ----

        // RegisterHotKey: claiming the pick-color shortcut.
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        // UnregisterHotKey: releasing the pick-color shortcut.
        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
