using CyveTor.Client.Shared.Windows.Win32;
using System;
using System.Buffers;
using System.Runtime.InteropServices;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;
using CyveTor.Client.Plugins.WindowsMediaPlayer.Properties;

namespace CyveTor.Client.Plugins.WindowsMediaPlayer
{
    /// <summary>
    /// Handles player executables whose file major version is below 12; WindowsMediaPlayerRetreiver
    /// takes 12 and above, so each player matches at most one retriever.
    /// </summary>
    public class WindowsMediaPlayerLegacyRetreiver : IDocumentRetreiver
    {
        private readonly AutomationPath windowsMediaPlayerPath;
        private readonly ILogger<WindowsMediaPlayerLegacyRetreiver> logger;

        public WindowsMediaPlayerLegacyRetreiver(ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<WindowsMediaPlayerLegacyRetreiver>();

            // The title is read from an Edit node reached through a Pane and then a Custom node;
            // the newer retriever uses Group in place of Custom.
            this.windowsMediaPlayerPath = new AutomationPath(new[]
                                                             {
                                                                 new AutomationNodeRule(ControlType.Pane),
                                                                 new AutomationNodeRule(ControlType.Custom),
                                                                 new AutomationNodeRule(ControlType.Edit)
                                                             }, logger);
        }

        /// <summary>
        /// A path that ends otherwise or has no readable version yields false, so no document is
        /// reported.
        /// </summary>
        static bool IsFileVersionBelow12(ApplicationInfo application)
        {
            bool isWmp = application.ExecutablePath.EndsWith(Resources.ApplicationNameWindowsMediaPlayer,
                                                            StringComparison.CurrentCultureIgnoreCase);

            if (!isWmp)
                return false;

            var queryResult = FileVersionHelper.GetVersion(application);

            if (!queryResult.HasValue)
                return false;

            int majorVersion = 12;

            // Example: major version 11 gives true here and false in the newer retriever; 12 gives
            // the reverse.
            return queryResult.Value < majorVersion;
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {

            if (!IsFileVersionBelow12(application))
                return null;

            return GetDocumentFromProcess(application.WindowHandle);
        }

        public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
        {
            string documentName = windowsMediaPlayerPath.GetNodeName(windowHandle);

            // A null name means the path found no node. A name that parses as a TimeSpan, such as
            // "00:03:25", is taken to be a playback time rather than a file name and is not
            // reported.
            if (documentName == null || TimeSpan.TryParse(documentName, out _))
                return null;

            var documentInfo = new DocumentInfo();
            documentInfo.DocumentName = documentName;
            documentInfo.DocumentPath = documentName;
            documentInfo.DocumentGroupName = Resources.ApplicationNameWindowsMediaPlayer;
            return documentInfo;
        }
    }


    /// <summary>
    /// Handles player executables whose file major version is 12 or above.
    /// </summary>
    public class WindowsMediaPlayerRetreiver : IDocumentRetreiver
    {
        private readonly AutomationPath windowsMediaPlayerPath;
        private readonly ILogger<WindowsMediaPlayerRetreiver> logger;

        public WindowsMediaPlayerRetreiver(ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<WindowsMediaPlayerRetreiver>();

            this.windowsMediaPlayerPath = new AutomationPath(new[]
                                                             {
                                                                 new AutomationNodeRule(ControlType.Pane),
                                                                 new AutomationNodeRule(ControlType.Group),
                                                                 new AutomationNodeRule(ControlType.Edit)
                                                             }, logger);
        }

        static bool IsFileVersion12OrAbove(ApplicationInfo application)
        {
            bool isWmp = application.ExecutablePath.EndsWith(Resources.ApplicationNameWindowsMediaPlayer,
                                                            StringComparison.CurrentCultureIgnoreCase);

            if (!isWmp)
                return false;

            var queryResult = FileVersionHelper.GetVersion(application);

            if (!queryResult.HasValue)
                return false;

            int majorVersion = 12;

            // Uses >= so that version 12 itself is handled here, keeping this range disjoint from
            // the legacy one.
            return queryResult.Value >= majorVersion;
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {

            if (!IsFileVersion12OrAbove(application))
                return null;

            return GetDocumentFromProcess(application.WindowHandle);
        }

        public DocumentInfo GetDocumentFromProcess(IntPtr windowHandle)
        {
            string documentName = windowsMediaPlayerPath.GetNodeName(windowHandle);

            // Rejects a missing node and any text that parses as a TimeSpan, as the legacy
            // retriever does.
            if (documentName == null || TimeSpan.TryParse(documentName, out _))
                return null;

            var documentInfo = new DocumentInfo();
            documentInfo.DocumentName = documentName;
            documentInfo.DocumentPath = documentName;
            documentInfo.DocumentGroupName = Resources.ApplicationNameWindowsMediaPlayer;
            return documentInfo;
        }
    }
}
