// Stands in for the host application's document and status tracking contracts.
using System;
using System.IO;

namespace CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>The foreground window that the tracker asks the retrievers about.</summary>
    public class ApplicationInfo
    {
        public string ExecutablePath { get; set; }

        public string ExeNameLower => Path.GetFileName(ExecutablePath).ToLowerInvariant();

        public string Title { get; set; }

        public IntPtr WindowHandle { get; set; }

        public int? ProcessId { get; set; }

        public string ProcessName { get; set; }
    }

    /// <summary>The process of the foreground window, as the status providers see it.</summary>
    public class ActiveProcess
    {
        public string ProcessName { get; set; }

        public int? ProcessId { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentPath { get; set; }

        public string DocumentName { get; set; }

        public string DocumentType { get; set; }

        public string DocumentGroupName { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        PerProcess,
        CacheObjectReference,
        CacheBlockedDoclink
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public int CallOrder { get; set; }

        public DocumentCacheOption DocumentCacheOption { get; set; }
    }

    /// <summary>A document that the tracker keeps for a window; a new one is not being inserted into the timeline.</summary>
    public class DocumentCache
    {
        public DocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheOption)
        {
            ApplicationInfo = applicationInfo;
            DocumentInfo = documentInfo;
        }

        public ApplicationInfo ApplicationInfo { get; }

        public DocumentInfo DocumentInfo { get; }

        public bool Busy { get; set; }

        public bool NotInserting { get; set; } = true;
    }

    public enum ApplicationStatus
    {
        Unknown,
        Active,
        Ignore,
        Private
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>A retriever for one application: asks for the document only for that application's windows.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo() : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo();
    }
}
