using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Finkit.ManicTime.Shared;

namespace Plugins.CustomTitle
{
	/// <summary>
	/// Method class to get recently used files from the Windows shell jump list.
	/// </summary>
	public class JumpListRecentFileRetriever
	{
		/// <summary>
		/// Jump list files whose last write is older than this span are neither loaded nor kept in
		/// the dictionary.
		/// </summary>
		private readonly TimeSpan maxTimeFromLastAccess = TimeSpan.FromDays(DataTables.GetDouble(0));
		private readonly TimeSpan cacheExpiration = TimeSpan.FromMinutes(DataTables.GetDouble(0));
		private readonly string[] unwantedFileSuffixes = new[] { StringResources.Lookup(18642), StringResources.Lookup(18723) };

		/// <summary>
		/// Keyed by the jump list file path as passed to LoadAutoJumplist; removal later uses the
		/// full path of SourceFile, so both must agree for stale entries to be dropped.
		/// </summary>
		private readonly Dictionary<string, AutomaticDestinationWithTimestamp> automaticDestinations = new Dictionary<string, AutomaticDestinationWithTimestamp>();

		/// <summary>
		/// Maps a key to a jump list file path, so a later lookup can go straight to one automatic
		/// destination instead of scanning all of them.
		/// </summary>
		private readonly LruCache<int, string> lastJumpListByProcess = new LruCache<int, string>(DataTables.GetInt(11), TimeSpan.FromMinutes(DataTables.GetDouble(1)), null, null, null, false);

		private readonly object enableSynch = new object();
		private bool enableLocked;

		/// <summary>
		/// Get whether this object is enabled for watching the jump lists.
		/// </summary>
		public bool IsEnabled { get; private set; }

		/// <summary>
		/// Set whether this object is enabled for watching the jump lists.
		/// </summary>
		/// <param name="enabled">Whether to watch or not.</param>
		public void SetIsEnabled(bool enabled)
		{
			// Disabling only clears the flag; the encoding registration done by an earlier enable
			// stays in effect.
			IsEnabled = enabled;
			if (enabled)
			{
				TryWatch();
			}
		}

		/// <summary>
		/// Find the most recently used jump list entry for the wanted file, first in the jump list last found for the process
		/// </summary>
		/// <param name="fileName">The wanted file name</param>
		/// <param name="processId">The process whose jump list is remembered</param>
		/// <returns>The entry path, and whether an entry was found</returns>
		public (string, bool) Retrieve(string fileName, int processId)
		{
			if (!IsEnabled)
			{
				return (null, false);
			}

			AutomaticDestinationWithTimestamp cachedAutomaticDestination = GetCachedAutomaticDestination(processId);
			var (jumpListPath, entryPath, _) = cachedAutomaticDestination != null
				? FindLatestEntry(cachedAutomaticDestination, fileName)
				: FindLatestEntry(fileName);
			if (jumpListPath == null)
			{
				return (null, false);
			}

			lastJumpListByProcess[processId] = jumpListPath;
			return (entryPath, true);
		}

		/// <summary>
		/// Find the most recently used jump list entry for the wanted file name in all known jump lists
		/// </summary>
		/// <param name="wantedFileName">The wanted file name</param>
		/// <returns>The jump list path, the entry path and the entry modification time</returns>
		private (string, string, DateTimeOffset?) FindLatestEntry(string wantedFileName)
		{
			TryRefresh(null);
			return FindLatestEntry(wantedFileName, automaticDestinations.Values.ToArray());
		}

		/// <summary>
		/// Find the most recently used jump list entry for the wanted file name, looking first in the specified automatic destination
		/// </summary>
		/// <param name="automaticDestinationWithTimestamp">An automatic destination, possibly already modified</param>
		/// <param name="wantedFileName">The wanted file name</param>
		/// <returns>The jump list path, the entry path and the entry modification time</returns>
		private (string, string, DateTimeOffset?) FindLatestEntry(AutomaticDestinationWithTimestamp automaticDestinationWithTimestamp, string wantedFileName)
		{
			// Only the given jump list is reread here; a full scan of all jump list files happens
			// only if it yields no match.
			TryRefresh(automaticDestinationWithTimestamp);
			// The refresh stores a reloaded list under the same path; search that one.
			automaticDestinationWithTimestamp = automaticDestinations.GetValueOrDefault(automaticDestinationWithTimestamp.AutomaticDestination.SourceFile, automaticDestinationWithTimestamp);
			(string jumpListPath, string entryPath, DateTimeOffset? fileModificationTime) latestEntry = FindLatestEntry(wantedFileName, automaticDestinationWithTimestamp);
			if (latestEntry.jumpListPath != null)
			{
				return latestEntry;
			}

			// Otherwise, try again after refreshing (because perhaps a new jump list hasn't been registered yet):
			return FindLatestEntry(wantedFileName);
		}

		/// <summary>
		/// Get the cached automatic destination for the specified key
		/// </summary>
		/// <param name="key">The cache key</param>
		/// <returns>The automatic destination, or null when not known</returns>
		private AutomaticDestinationWithTimestamp GetCachedAutomaticDestination(int key)
		{
			string filePath = lastJumpListByProcess.GetValueOrDefault(key);
			if (filePath == null)
			{
				return null;
			}

			return automaticDestinations.GetValueOrDefault(filePath);
		}

		/// <summary>
		/// Get the last used entry from the specified automatic destinations, for the specified file name
		/// </summary>
		/// <param name="wantedFileName">The wanted file name</param>
		/// <param name="automaticDestinationsToSearch">The automatic destinations to search</param>
		/// <returns>The jump list path, the entry path and the entry modification time</returns>
		private (string, string, DateTimeOffset?) FindLatestEntry(string wantedFileName, params AutomaticDestinationWithTimestamp[] automaticDestinationsToSearch)
		{
			// Every entry of every given jump list whose path contains the wanted name in any
			// casing is a candidate; the exact name check follows after sorting.
			var matchingEntries = automaticDestinationsToSearch
				.SelectMany(x => x.AutomaticDestination.DestListEntries
					.Select(entry => new
					{
						entry,
						jumpListPath = Path.GetFullPath(x.AutomaticDestination.SourceFile)
					}))
				.Where(x => x.entry.Path.Contains(wantedFileName, StringComparison.OrdinalIgnoreCase))
				.Select(
					x =>
					{
						// Path.GetFileName can throw on a path with invalid characters; such
						// entries are skipped instead of failing the whole search.
						try
						{
							return new
							{
								entryPath = x.entry.Path,
								fileName = Path.GetFileName(x.entry.Path),
								fileModificationTime = x.entry.LastModified,
								x.jumpListPath
							};
						}
						catch (Exception)
						{
							return null;
						}
					})
				.Where(x => x != null)
				.OrderByDescending(x => x.fileModificationTime)
				.ToArray();

			var result = matchingEntries
				.FirstOrDefault(x => IsSameFileName(x.fileName, wantedFileName));

			// All three values are null when nothing matches, and callers test the first one for
			// that.
			return (result?.jumpListPath, result?.entryPath, result?.fileModificationTime);
		}

		private void TryRefresh(AutomaticDestinationWithTimestamp automaticDestinationWithTimestamp = null)
		{
			RecentFileEntry[] jumpListFiles = GetJumpListFiles(automaticDestinationWithTimestamp?.AutomaticDestination.SourceFile);
			foreach (var jumpListFile in jumpListFiles)
			{
				var currentAutomaticDestination = automaticDestinations.GetValueOrDefault(jumpListFile.FilePath);

				// A jump list is parsed only when unknown or when its file was written after the
				// stored timestamp, so unchanged lists are not read again.
				if (currentAutomaticDestination is null || jumpListFile.LastAccessTime > currentAutomaticDestination.Timestamp)
				{
					var newAutomaticDestination = JumpList.JumpList.LoadAutoJumplist(jumpListFile.FilePath);

					automaticDestinations[jumpListFile.FilePath] = new AutomaticDestinationWithTimestamp(newAutomaticDestination, jumpListFile.LastAccessTime);
				}
			}

			// Collected into an array first because the dictionary cannot be changed while its
			// values are being enumerated.
			var automaticDestinationsToRemove = automaticDestinations.Values
				.Where(IsInactive)
				.Select(x => Path.GetFullPath(x.AutomaticDestination.SourceFile))
				.ToArray();

			foreach (var automaticDestinationToRemove in automaticDestinationsToRemove)
			{
				automaticDestinations.Remove(automaticDestinationToRemove);
			}
		}

		/// <summary>
		/// Get the jump list files, either only the specified one or all recent automatic destinations.
		/// </summary>
		/// <param name="filePath">Path of a single jump list file, or null for all of them.</param>
		/// <returns>The jump list files.</returns>
		private RecentFileEntry[] GetJumpListFiles(string filePath)
		{
			if (filePath != null)
			{
				// A single requested file skips the recency and exclusion filter, so it is
				// reloaded even if it would be filtered out in a full scan.
				var fileInfo = new FileInfo(filePath);
				var jumpListFile = RecentFileEntry.FromPath(filePath, fileInfo.LastWriteTime);
				return new[] { jumpListFile };
			}

			FileInfo[] files = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringResources.Lookup(18584)))
				.GetFiles(StringResources.Lookup(18679));

			return files
				.Select(x => RecentFileEntry.FromPath(x.FullName, x.LastWriteTime))
				.Where(IsWantedJumpListItem)
				.ToArray();
		}

		/// <summary>
		/// Is the file name the same as the specified name, optionally followed by a single extension.
		/// </summary>
		/// <param name="fileName">The file name to test.</param>
		/// <param name="wantedName">The name to compare with.</param>
		/// <returns>Whether both denote the same file.</returns>
		internal static bool IsSameFileName(string fileName, string wantedName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			// The entry must begin with the wanted name, for example "report" matches
			// "Report.docx" but not "MyReport.docx".
			if (!fileName.StartsWith(wantedName, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// Whatever follows the wanted name decides the match; an exact name leaves an empty
			// remainder.
			string remainder = fileName.Substring(wantedName.Length);

			// A remainder that starts with the separator and holds that character only once counts
			// as a single extension, so "report.docx" matches but "report.old.docx" does not.
			if (remainder.StartsWith(StringResources.Lookup(18740))
				&& remainder.IndexOf((char)DataTables.GetInt(12)) == remainder.LastIndexOf((char)DataTables.GetInt(12)))
			{
				return true;
			}

			return remainder == string.Empty;
		}

		/// <summary>
		/// Is the specified automatic destination older than the remembered most recently used cut-off.
		/// </summary>
		/// <param name="automaticDestination">The automatic destination to test.</param>
		/// <returns>If the timestamp of the automatic destination is older than the remembered most recently used cut-off.</returns>
		private bool IsInactive(AutomaticDestinationWithTimestamp automaticDestination)
		{
			// With a span of 30 days, a jump list last written 31 days ago is inactive and is
			// removed on the next refresh.
			return automaticDestination.Timestamp < DateTime.Now.Subtract(maxTimeFromLastAccess);
		}

		/// <summary>
		/// Is the jump list file recent enough and not excluded
		/// </summary>
		/// <param name="jumpListItem">The jump list file</param>
		/// <returns>Whether the jump list file should be read</returns>
		private bool IsWantedJumpListItem(RecentFileEntry jumpListItem)
		{
			if (jumpListItem.LastAccessTime > DateTime.Now.Subtract(maxTimeFromLastAccess))
			{
				// A path that ends with any of the excluded suffixes is excluded.
				return !unwantedFileSuffixes.Any(suffix => jumpListItem.FilePath.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
			}
			return false;
		}

		/// <summary>
		/// A jump list file with its last change time.
		/// </summary>
		internal class RecentFileEntry
		{
			/// <summary>
			/// Get the file path.
			/// </summary>
			public string FilePath { get; }

			/// <summary>
			/// Get the file name.
			/// </summary>
			public string DisplayName { get; }

			/// <summary>
			/// Get the timestamp when the file was last changed.
			/// </summary>
			public DateTime LastAccessTime { get; }

			/// <summary>
			/// Constructor for the entry
			/// </summary>
			/// <param name="filePath">File path.</param>
			/// <param name="displayName">File name.</param>
			/// <param name="lastAccessTime">Timestamp when the file was last changed.</param>
			public RecentFileEntry(string filePath, string displayName, DateTime lastAccessTime)
			{
				FilePath = filePath;
				DisplayName = displayName;
				LastAccessTime = lastAccessTime;
			}

			/// <summary>
			/// Build a new entry
			/// </summary>
			/// <param name="itemPath">Path to the file</param>
			/// <param name="timestamp">Timestamp that the file was changed</param>
			/// <returns>The built entry</returns>
			public static RecentFileEntry FromPath(string itemPath, DateTime timestamp)
			{
				string displayName = Path.GetFileName(itemPath);

				return new RecentFileEntry(itemPath, displayName, timestamp);
			}
		}

		/// <summary>
		/// Prepare reading the jump lists, once
		/// </summary>
		private void TryWatch()
		{
			lock (enableSynch)
			{
				// Registration runs at most once per instance, even if enabling is switched on
				// repeatedly or from several threads.
				if (enableLocked)
				{
					return;
				}

				// Makes the code page encodings available, which .NET 6 does not provide by
				// default, before any jump list is read.
				Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

				enableLocked = true;
			}
		}

		/// <summary>
		/// Constructor for the retriever
		/// </summary>
		public JumpListRecentFileRetriever()
		{
		}
	}
}
