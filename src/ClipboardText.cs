using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AldaVex
{
    internal static class ClipboardText
    {
        // Written with the Win32 calls rather than Clipboard.SetText, so a clipboard held by another
        // program gives false instead of an exception.
        public static bool Set(string text)
        {
            // Another program may hold the clipboard for a moment, so opening is retried briefly.
            for (int tries = 1; !NativeMethods.OpenClipboard(IntPtr.Zero); tries++)
            {
                if (tries == 10) return false;
                Thread.Sleep(20);
            }
            try
            {
                NativeMethods.EmptyClipboard();
                byte[] data = Encoding.Unicode.GetBytes(text + "\0");
                IntPtr mem = NativeMethods.GlobalAlloc(NativeMethods.GMEM_MOVEABLE, (UIntPtr)data.Length);
                if (mem == IntPtr.Zero) return false;
                Marshal.Copy(data, 0, NativeMethods.GlobalLock(mem), data.Length);
                NativeMethods.GlobalUnlock(mem);
                if (NativeMethods.SetClipboardData(NativeMethods.CF_UNICODETEXT, mem) != IntPtr.Zero) return true;
                NativeMethods.GlobalFree(mem);
                return false;
            }
            finally
            {
                NativeMethods.CloseClipboard();
            }
        }
    }
}
