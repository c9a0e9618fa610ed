// Stands in for the host application's window API, over a table of window captions that a program fills.
using System;
using System.Collections.Concurrent;

namespace CyveTor.Client.Shared.Windows.Win32
{
    public static class User32
    {
        private static readonly ConcurrentDictionary<IntPtr, string> captions = new ConcurrentDictionary<IntPtr, string>();

        public static void SetWindowText(IntPtr windowHandle, string caption) => captions[windowHandle] = caption;

        /// <summary>The window's caption, or null for a window whose caption can't be read.</summary>
        public static string GetWindowText(IntPtr windowHandle) => captions.TryGetValue(windowHandle, out string caption) ? caption : null;
    }
}
