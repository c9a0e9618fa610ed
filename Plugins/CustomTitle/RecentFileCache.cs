/*
 * Remembers one document for one application window, so it can be reused until another window or
 * executable is seen. It also counts failed jump-list lookups. GetOrClearFromCache returns the
 * stored document on a match; otherwise it drops the entry and resets the counter.
 * CheckJumpListFileRetryExceeded drops the entry and advances the counter.
 */
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    private DocumentCacheEntry _cache;
    /// <summary>
    /// Raised by each counted failure and reset only when GetOrClearFromCache sees a different
    /// application.
    /// </summary>
    public int _retryCount;

    public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
    {
        _cache = new DocumentCacheEntry(applicationInfo, documentInfo, DocumentCacheOption.CacheBlockedDoclink);
    }

    public DocumentInfo GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (_cache == null)
        {
            return null;
        }

        if (_cache.MatchesApplication(applicationInfo))
        {
            return _cache.DocumentInfo;
        }

        _cache = null;
        _retryCount = 0;

        return null;
    }

    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            _cache = null;
            _retryCount++;
        }

        // If DataTables returns 3, the fourth counted failure is the first call that returns true.
        // Passing false only reads the current state.
        return _retryCount > DataTables.GetInt(7);
    }

    internal class DocumentCacheEntry : DocumentCache
    {
        public DocumentCacheEntry(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption cacheOption)
            : base(applicationInfo, documentInfo, cacheOption)
        {
            WindowHandle = applicationInfo.WindowHandle;
        }

        private nint _windowHandle;

        public nint WindowHandle
        {
            get => _windowHandle;
            set => _windowHandle = value;
        }

        public bool MatchesApplication(ApplicationInfo appInfo)
        {
            // A match needs the base Busy or NotInserting state, then the same window handle and
            // the same executable path.
            if (Busy || NotInserting)
            {
                var handle = appInfo.WindowHandle;
                if (handle.Equals(WindowHandle))
                {
                    return ApplicationInfo.ExecutablePath == appInfo.ExecutablePath;
                }
            }

            return false;
        }
    }
}
