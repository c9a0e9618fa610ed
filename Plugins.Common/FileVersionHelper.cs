using System.Diagnostics;
using System.IO;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Common
{
    public static class FileVersionHelper
    {
        /// <summary>The file major version of the window's executable, or null when it has none.</summary>
        public static int? GetVersion(ApplicationInfo application)
        {
            if (!File.Exists(application.ExecutablePath))
                return null;

            FileVersionInfo version = FileVersionInfo.GetVersionInfo(application.ExecutablePath);
            return version.FileVersion == null ? null : version.FileMajorPart;
        }
    }
}
