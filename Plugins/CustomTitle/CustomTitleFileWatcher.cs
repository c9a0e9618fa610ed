using JumpList;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        private readonly AutomaticDestination automaticDestination;

        private readonly System.DateTime timestamp;

        public AutomaticDestination AutomaticDestination{
            get{
                return automaticDestination;
            }
        }

        public System.DateTime Timestamp{
            get{
                return timestamp;
            }
        }

        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, System.DateTime timestamp){
            this.automaticDestination = automaticDestination;
            this.timestamp = timestamp;
        }
    }

    public class CustomTitleFileWatcher
    {
        private readonly object syncRoot;

        private System.IO.FileSystemWatcher fileWatcher;

        private System.IO.FileSystemWatcher directoryWatcher;

        private readonly string filePath;

        private readonly string fileName;

        private readonly string directoryPath;

        private readonly string parentDirectoryPath;

        /// <summary>
        /// The empty handler lets OnChanged raise the event without a null check.
        /// </summary>
        public event System.EventHandler Changed = delegate { };

        public CustomTitleFileWatcher(string path){
            syncRoot = new object();
            filePath = path;
            fileName = System.IO.Path.GetFileName(path);
            directoryPath = System.IO.Path.GetDirectoryName(path);
            parentDirectoryPath = System.IO.Path.GetDirectoryName(directoryPath);
        }

        public void Start(){
            lock (syncRoot){
                try {
                    // Calling Start again disposes the earlier watchers first, so no watcher is
                    // left raising events twice.
                    Stop();

                    // Watching from the parent folder, rather than the file's folder, keeps the
                    // watcher working when that folder is renamed or recreated. The name filter
                    // plus subdirectories also matches same-named files in sibling folders, so
                    // OnFileChanged compares full paths.
                    fileWatcher = new System.IO.FileSystemWatcher(parentDirectoryPath, fileName);
                    fileWatcher.IncludeSubdirectories = true;
                    fileWatcher.Created += OnFileChanged;
                    fileWatcher.Changed += OnFileChanged;
                    fileWatcher.Deleted += OnFileChanged;
                    fileWatcher.Renamed += OnRenamed;
                    fileWatcher.EnableRaisingEvents = true;

                    // A second watcher with no filter is needed because the name filter on the
                    // first one would hide folder renames.
                    directoryWatcher = new System.IO.FileSystemWatcher(parentDirectoryPath);
                    directoryWatcher.IncludeSubdirectories = true;
                    directoryWatcher.Renamed += OnRenamed;
                    directoryWatcher.EnableRaisingEvents = true;
                } catch (System.Exception ex) {
                    Finkit.ManicTime.Shared.Logging.Log.Error(ex);
                }
            }
        }

        public void Stop(){
            lock (syncRoot){
                if (fileWatcher != null){
                    fileWatcher.EnableRaisingEvents = false;
                    fileWatcher.Created -= OnFileChanged;
                    fileWatcher.Changed -= OnFileChanged;
                    fileWatcher.Deleted -= OnFileChanged;
                    fileWatcher.Renamed -= OnRenamed;
                    fileWatcher.Dispose();
                    fileWatcher = null;
                }

                if (directoryWatcher != null){
                    directoryWatcher.EnableRaisingEvents = false;
                    directoryWatcher.Renamed -= OnRenamed;
                    directoryWatcher.Dispose();
                    directoryWatcher = null;
                }
            }
        }

        private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e){
            lock (syncRoot){
                // A late event can arrive after Stop has disposed the watcher; in that case it is
                // ignored.
                if (fileWatcher == null){
                    return;
                }

                // Paths are compared ignoring case, so a file that differs from filePath only in
                // letter case still counts.
                if (string.Compare(e.FullPath, filePath, System.StringComparison.OrdinalIgnoreCase) == 0){
                    OnChanged();
                }
            }
        }

        private void OnRenamed(object sender, System.IO.RenamedEventArgs e){
            // A rename of the file's own folder counts as a change only if the file is found under
            // the folder's new name.
            bool directoryRenamedAway = string.Compare(e.OldFullPath, directoryPath, System.StringComparison.OrdinalIgnoreCase) == 0
                && System.IO.File.Exists(System.IO.Path.Combine(e.FullPath, fileName));

            // The file's folder path reappears when another folder is renamed to it, which brings
            // the file back into place.
            bool directoryRenamedInto = string.Compare(e.FullPath, directoryPath, System.StringComparison.OrdinalIgnoreCase) == 0
                && System.IO.File.Exists(System.IO.Path.Combine(e.FullPath, fileName));

            // The file is renamed away, or another file is renamed onto it, as editors do when they
            // save through a temporary file.
            bool fileRenamed = string.Compare(e.OldFullPath, filePath, System.StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(e.FullPath, filePath, System.StringComparison.OrdinalIgnoreCase) == 0;

            if (directoryRenamedAway || directoryRenamedInto || fileRenamed){
                OnChanged();
            }
        }

        private void OnChanged(){
            Changed.Invoke(this, System.EventArgs.Empty);
        }
    }
}
