using System.Collections.Generic;
using Finkit.ManicTime.Shared;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// Given a process name and id, attempt to locate the process
        /// that has the same name in our browser document cache. 
        /// </summary>
        private static BrowserMessage? DocByProcess(string processName, int? processId)
        {
            var browserMessage = DocumentCacheById.GetValueOrDefault(processId);
            if (browserMessage == null)
            {
                var pName = _mapProcessNames.GetValueOrDefault(processName.ToLowerInvariant())?.ToLower();
                if (pName == null)
                    pName = processName.ToLowerInvariant();
                browserMessage = DocumentCacheByProcessName[pName];
            }
            return browserMessage;
        }

        public static bool IsPrivate(string processName, int? processId)
        {
            BrowserMessage? doc = DocByProcess(
                    processName,
                    processId
                );
            return doc?.IsPrivate ?? false;
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            CreateServer();
        }
    }
}
