using JumpList;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
	[DocumentRetreiver(CallOrder = 11, DocumentCacheOption = default(DocumentCacheOption))]
	public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
	{
		private readonly object lockObject = new object();

		private readonly string commonRulesDir;
		private readonly string localRulesDir;
		private readonly JumpListRecentFileRetriever recentFileRetriever;
		private readonly RecentFileCache recentFileCache;

		private CustomTitleFileWatcher ruleFilesWatcher;
		private CustomTitleFileWatcher localRuleFileWatcher;

		public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
		{
			this.commonRulesDir = commonRulesDir;
			this.localRulesDir = localRulesDir;

			this.recentFileRetriever = jumpListRecentFileRetriever;
			this.recentFileCache = new RecentFileCache();
		}

		public string GetCommonRulesFilePath()
		{
			return Path.Combine(this.commonRulesDir, "titlerules.txt");
		}

		public string GetLocalRulesFilePath()
		{
			return Path.Combine(this.localRulesDir, "titlerules-local.txt");
		}

		private string _commonRulesFilePath = null;
		private string CommonRulesFilePath
		{
			get
			{
				if (this._commonRulesFilePath is null)
				{
					this._commonRulesFilePath = this.GetCommonRulesFilePath();
					// Set the path before starting the watcher, because InitializeFileWatcher
					// reads CommonRulesFilePath again and would otherwise recurse.
					this.InitializeFileWatcher();
				}
				return this._commonRulesFilePath;
			}
		}

		private string _localRulesFilePath = null;
		private string LocalRulesFilePath
		{
			get
			{
				if (this._localRulesFilePath is null)
					this._localRulesFilePath = this.GetLocalRulesFilePath();
				return this._localRulesFilePath;
			}
		}

		private TitleRule[] _cachedRules = null;
		private TitleRule[] CachedRules
		{
			get
			{
				if (this._cachedRules is null)
					this._cachedRules = GetRules(this.CommonRulesFilePath).Union(GetRules(this.LocalRulesFilePath)).ToArray();
				return this._cachedRules;
			}
		}

		public DocumentInfo GetDocument(ApplicationInfo application)
		{
			lock (this.lockObject)
			{
				try
				{
					if (this.CachedRules is null)
						return null;

					// Check cache
					DocumentInfo cachedDocument = this.recentFileCache.GetOrClearFromCache(application);
					if (cachedDocument is not null)
						return cachedDocument;

					bool MatchesApplication(TitleRule rule)
					{
						return application.ProcessName.Equals(rule.Application, StringComparison.OrdinalIgnoreCase);
					}

					foreach (TitleRule rule in this.CachedRules.Where(MatchesApplication))
					{
						string fileName = "";
						string documentName = "";

						// --- Match the FILE
						if (rule.Replacement is not null)
						{
							if (!this.TryReplace(application.Title, rule.FilePattern, rule.Replacement, out string result))
								continue;

							fileName = result;
						}
						else
						{
							Match match = Regex.Match(application.Title, rule.FilePattern);
							if (match.Success && match.Groups.Count >= 2)
							{
								// Take the first capture group that is non-empty after trimming.
								// Without a usable group, fileName stays empty and the next rule
								// is tried.
								for (var i = 1; i < match.Groups.Count; i++)
								{
									fileName = match.Groups[i].Value.Trim();
									if (!String.IsNullOrEmpty(fileName))
										break;
								}
							}
						}

						// --- Match the TITLE
						if (rule.TitlePattern is not null)
						{
							if (rule.Separator is not null)
							{
								if (!this.TryReplace(application.Title, rule.TitlePattern, rule.Separator, out string result))
									continue;

								documentName = result;
							}
							else
							{
								Match match = Regex.Match(application.Title, rule.TitlePattern);
								if (match.Success && match.Groups.Count >= 2)
								{
									for (var i = 1; i < match.Groups.Count; i++)
									{
										documentName = match.Groups[i].Value.Trim();
										if (!String.IsNullOrEmpty(documentName))
											break;
									}
								}
							}
						}
						// There is no TITLE section in the rule
						else
						{
							documentName = fileName;
						}

						// A rule yields a document only when it produced a file name. Otherwise
						// the loop moves on to the next rule.
						if (!String.IsNullOrEmpty(fileName))
						{
							if (this.recentFileRetriever is not null)
							{
								(string fromJumpList, bool found) = this.recentFileRetriever.Retrieve(fileName, application.ProcessId.GetValueOrDefault());
								DocumentInfo documentInfo = new DocumentInfo();
								documentInfo.DocumentPath = fileName;
								documentInfo.DocumentName = fromJumpList ?? documentName;
								documentInfo.DocumentType = "CustomTitle";
								// Only results the retriever reports as found are cached.
								if (found && (fromJumpList is not null || this.recentFileCache.CheckJumpListFileRetryExceeded(true)))
									this.recentFileCache.Cache(application, documentInfo);
								return documentInfo;
							}
							else
							{
								DocumentInfo documentInfo = new DocumentInfo();
								documentInfo.DocumentPath = fileName;
								documentInfo.DocumentName = documentName;
								documentInfo.DocumentType = "CustomTitle";
								this.recentFileCache.Cache(application, documentInfo);
								return documentInfo;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
			return null;
		}

		/// <summary>
		/// The replacement may use group references. For example, title "report.docx - Word" with
		/// pattern "^(.*) - Word$" and replacement "$1" gives "report.docx". Text outside a match
		/// is kept unchanged.
		/// </summary>
		private bool TryReplace(string applicationString, string match, string replacement, out string result)
		{
			int replacementIndex = 0;

			string ReplaceMatch(Match m)
			{
				replacementIndex++;
				return m.Result(replacement);
			}

			result = Regex.Replace(applicationString, match, ReplaceMatch);
			// The evaluator counts matches, so false means the pattern never matched and the rule
			// is skipped.
			return replacementIndex != 0;
		}

		public void Dispose()
		{
			lock (this.lockObject)
			{
				this.DisposeFileWatcher();
			}
		}

		private void InitializeFileWatcher()
		{
			try
			{
				this.DisposeFileWatcher();

				this.ruleFilesWatcher = new CustomTitleFileWatcher(this.CommonRulesFilePath);
				this.ruleFilesWatcher.Changed += this.FileChanged;
				this.ruleFilesWatcher.Start();

				this.localRuleFileWatcher = new CustomTitleFileWatcher(this.LocalRulesFilePath);
				this.localRuleFileWatcher.Changed += this.FileChanged;
				this.localRuleFileWatcher.Start();
			}
			catch (System.Exception ex)
			{
				Log.Error(ex);
			}
		}

		private void FileChanged(object sender, EventArgs e)
		{
			lock (this.lockObject)
			{
				// Clearing the cache makes the next lookup reread both rule files under the same
				// lock.
				this._cachedRules = null;
			}
		}

		private void DisposeFileWatcher()
		{
			if (this.ruleFilesWatcher is not null)
			{
				this.ruleFilesWatcher.Stop();
				this.ruleFilesWatcher.Changed -= this.FileChanged;
				this.ruleFilesWatcher = null;
			}

			if (this.localRuleFileWatcher is not null)
			{
				this.localRuleFileWatcher.Stop();
				this.localRuleFileWatcher.Changed -= this.FileChanged;
				this.localRuleFileWatcher = null;
			}
		}

		private static TitleRule[] GetRules(string filePath)
		{
			try
			{
				string content = "";
				// A missing file yields no rules rather than an error.
				if (File.Exists(filePath))
					content = File.ReadAllText(filePath, Encoding.Default);

				string[] lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				return lines.Where(HasFields).Select(ParseRule).ToArray();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				return new TitleRule[0];
			}
		}

		private static bool HasFields(string line)
		{
			// Lines starting with # are comments. A tab at index 0 means an empty first field, so
			// that line is rejected too.
			if (!line.StartsWith("#"))
				return line.IndexOfAny(new[] { '\t' }) > 0;
			return false;
		}

		private static TitleRule ParseRule(string line)
		{
			// HasFields guarantees a tab, so fields 0 and 1 always exist, though field 1 may be
			// empty.
			string[] fields = line.Split('\t', StringSplitOptions.None);
			TitleRule rule = new TitleRule();
			rule.Application = fields[0].Trim();
			rule.FilePattern = fields[1].Trim();
			rule.Replacement = GetFieldAt(fields, 2);
			rule.TitlePattern = GetFieldAt(fields, 3);
			rule.Separator = GetFieldAt(fields, 4);
			return rule;
		}

		/// <summary>
		/// Missing, empty or whitespace-only columns become null, so the null checks in GetDocument
		/// mean "column not given".
		/// </summary>
		internal static string GetFieldAt(string[] fields, int index)
		{
			if (fields.Length <= index)
				return null;

			string value = fields[index]?.Trim();
			if (String.IsNullOrEmpty(value))
				return null;
			return value;
		}

		internal class TitleRule
		{
			public string Application { get; set; }
			public string FilePattern { get; set; }
			public string Replacement { get; set; }
			public string TitlePattern { get; set; }
			public string Separator { get; set; }
		}
	}
}
