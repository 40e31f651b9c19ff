/*
 * Interop helpers that split a command line into arguments with the shell's CommandLineToArgvW and
 * declare a delegate shape for window message handlers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.ComponentModel;

namespace TunaDesktop.WindowsInterop
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        // import DLL
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        private static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        // import DLL
        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// Throws Win32Exception when the native call returns null. Otherwise it reads numArgs
        /// pointers spaced one pointer size apart (offsets 0, 8, 16 on 64-bit) and copies each one
        /// as a Unicode string.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                var args = new string[numArgs];
                for (int i = 0; i < numArgs; i++)
                {
                    IntPtr strPtr = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    args[i] = Marshal.PtrToStringUni(strPtr);
                }

                return args;
            }
            finally
            {
                // Frees the array the shell allocated, after all strings have been copied out,
                // whether parsing succeeded or threw.
                _LocalFree(argv);
            }
        }

        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
