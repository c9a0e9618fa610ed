/*
 * Classifies a window for application tracking: processes whose name fails the Edge match get
 * null, and matching ones get Ignore or Active depending on the window caption check.
 */
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace CyveTor.Client.Plugins.Edge
{
    public partial class EdgeApplicationStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            // Null is returned only for non-matching processes, so a matching Edge process always
            // yields a status.
            if (!StringMatch.Matches(ProcessNameReader.Read(process)))
            {
                return null;
            }

            if (IsCaptionNonCollectable(windowHandle))
            {
                return ApplicationStatus.Ignore;
            }
            else
            {
                return ApplicationStatus.Active;
            }
        }
    }
}
