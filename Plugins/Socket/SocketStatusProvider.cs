using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Socket
{
    public class SocketStatusProvider : IApplicationStatusProvider
    {

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {

            bool isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);

            return isPrivate ? ApplicationStatus.Private : ApplicationStatus.Unknown;
        }
    }

}
