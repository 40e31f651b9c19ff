/*
 * The constructor builds a hidden window and hooks WndProc into it before any hotkey exists. Each
 * RegisterHotkey call takes a new id, registers the key and modifiers for that window's handle,
 * and keeps the id-to-handler pair. WndProc turns an incoming WM_HOTKEY back into its handler
 * through that id. ClearHotkeys releases every id; Dispose does that first, then unhooks and
 * destroys the window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using Keys = System.Windows.Forms.Keys;

namespace TunaDesktop.WindowsInterop
{
    /// <summary>
    /// System-wide hotkeys: each combination is registered with user32's RegisterHotKey for a
    /// message-only window, whose WM_HOTKEY messages run the handler given for it.
    /// </summary>
    public class HotkeyManager : IDisposable
    {
        /// <summary>
        /// A parent of -3 makes the window message-only: it is never shown and gets no broadcast
        /// messages.
        /// </summary>
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private readonly HwndSource source;
        private readonly Dictionary<int, EventHandler> handlers = new Dictionary<int, EventHandler>();
        private int nextId;

        public HotkeyManager()
        {
            source = new HwndSource(new HwndSourceParameters("ObmeVikHotkeys") { ParentWindow = HWND_MESSAGE });
            source.AddHook(WndProc);
        }

        public void RegisterHotkey(Keys key, EventHandler handler)
        {
            RegisterHotkey(key, ModifierKeys.None, handler);
        }

        public void RegisterHotkey(Keys key, ModifierKeys modifier1, ModifierKeys modifier2, EventHandler handler)
        {
            RegisterHotkey(key, modifier1 | modifier2, handler);
        }

        /// <summary>
        /// ModifierKeys' values (Alt 1, Control 2, Shift 4, Windows 8) are RegisterHotKey's MOD_
        /// flags. A combination that another program (or this one) holds throws ArgumentException.
        /// </summary>
        public void RegisterHotkey(Keys key, ModifierKeys modifiers, EventHandler handler)
        {
            // Ids start at 1 and are never reused, even after ClearHotkeys or a failed
            // registration.
            int id = ++nextId;
            // Masking with Keys.KeyCode strips any Forms modifier bits from key, so the modifiers
            // come only from the ModifierKeys argument.
            if (!RegisterHotKey(source.Handle, id, (uint)modifiers, (uint)(key & Keys.KeyCode)))
            {
                throw new ArgumentException("Hotkey " + modifiers + "+" + key + " is already registered",
                                            new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()));
            }
            // Stored only after registration succeeds, so a throw leaves handlers unchanged.
            handlers[id] = handler;
        }

        public void ClearHotkeys()
        {
            foreach (int id in handlers.Keys)
                UnregisterHotKey(source.Handle, id);
            handlers.Clear();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            EventHandler handler;
            // wParam carries the id that was passed to RegisterHotKey.
            if ((WM)msg == WM.HOTKEY && handlers.TryGetValue(wParam.ToInt32(), out handler))
            {
                handler(this, EventArgs.Empty);
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            // Hotkeys are released while the window handle still exists, before the source is
            // disposed.
            ClearHotkeys();
            source.RemoveHook(WndProc);
            source.Dispose();
        }
    }
}
