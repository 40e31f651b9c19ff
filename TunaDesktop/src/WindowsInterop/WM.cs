namespace TunaDesktop.WindowsInterop
{
    /// <summary>
    /// Window messages handled by this program.
    /// </summary>
    internal enum WM
    {
        HOTKEY = 0x0312,
    }
}
