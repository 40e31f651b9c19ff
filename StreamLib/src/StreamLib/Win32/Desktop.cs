/*
 * Exposes the Win32 GetDesktopWindow function from user32.dll, which returns the desktop window's
 * handle.
 */
using System;
using System.Runtime.InteropServices;
namespace StreamLib.Win32
{
    public static class Desktop
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

    }
}
