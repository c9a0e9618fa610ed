using CyveTor.Client.Shared.Windows.Win32;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace CyveTor.Client.Plugins.Edge
{
    public partial class EdgeApplicationStatusProvider
    {
        /// <summary>A window whose caption can't be read, or is empty, has nothing to collect.</summary>
        private static bool IsCaptionNonCollectable(nint windowHandle)
        {
            return string.IsNullOrEmpty(User32.GetWindowText(windowHandle));
        }
    }

    internal static class ProcessNameReader
    {
        /// <summary>The process's name without its extension, as the name match expects it.</summary>
        public static string Read(ActiveProcess process)
        {
            return process.ProcessName;
        }
    }
}
