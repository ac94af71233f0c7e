using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// File type descriptions with their file patterns, e.g. "Radiance HDR" with "*.hdr" and
	/// "*.pic", in the order they were added. Once locked, it can no longer be changed.
	/// </summary>
	[Serializable]
	public class FileSupportInfo
	{
		private readonly List<string> fileTypeDescriptions = new List<string>();
		private readonly Dictionary<string, List<string>> fileTypeDescriptionToFilePatternListDictionary = new Dictionary<string, List<string>>();
		private bool locked;

		public FileSupportInfo()
		{
		}

		/// <summary>
		/// Adds the patterns to the description; patterns already listed (ignoring case) are skipped.
		/// Throws InvalidOperationException once locked.
		/// </summary>
		public void Add(string fileTypeDescription, IEnumerable<string> filePatterns)
		{
			CheckNotLocked();
			List<string> patterns;
			if (!fileTypeDescriptionToFilePatternListDictionary.TryGetValue(fileTypeDescription, out patterns))
			{
				patterns = new List<string>();
				fileTypeDescriptions.Add(fileTypeDescription);
				fileTypeDescriptionToFilePatternListDictionary.Add(fileTypeDescription, patterns);
			}
			foreach (string filePattern in filePatterns)
			{
				if (!patterns.Contains(filePattern, StringComparer.OrdinalIgnoreCase))
				{
					patterns.Add(filePattern);
				}
			}
		}

		public void Lock()
		{
			locked = true;
		}

		/// <summary>
		/// Copies the entries of other into this info. For a description both already have,
		/// mergePatterns true adds the other's patterns to it; false keeps this info's patterns.
		/// </summary>
		public void Assimilate(FileSupportInfo other, bool mergePatterns)
		{
			CheckNotLocked();
			foreach (string fileTypeDescription in other.fileTypeDescriptions)
			{
				if (mergePatterns || !fileTypeDescriptionToFilePatternListDictionary.ContainsKey(fileTypeDescription))
				{
					Add(fileTypeDescription, other.fileTypeDescriptionToFilePatternListDictionary[fileTypeDescription]);
				}
			}
		}

		/// <summary>
		/// True if the file name of filePath matches any pattern, ignoring case.
		/// </summary>
		public bool SupportsFilePath(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				return false;
			string fileName = Path.GetFileName(filePath);
			return AllFilePatterns().Any(filePattern => MatchesPattern(fileName, filePattern));
		}

		/// <summary>
		/// Checks the path of the uri (the local path for file uris) as SupportsFilePath does.
		/// </summary>
		public bool SupportsUri(Uri uri)
		{
			if (uri == null)
				return false;
			if (!uri.IsAbsoluteUri)
				return SupportsFilePath(uri.OriginalString);
			return SupportsFilePath(uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath));
		}

		/// <summary>
		/// The extensions of all "*.ext" patterns without the dot, e.g. "hdr", each once.
		/// </summary>
		public List<string> BuildSupportedExtensionsList()
		{
			return AllFilePatterns()
				.Where(filePattern => filePattern.StartsWith("*.", StringComparison.Ordinal) && filePattern != "*.*")
				.Select(filePattern => filePattern.Substring(2))
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToList();
		}

		/// <summary>
		/// Builds a file dialog filter, "description (*.a;*.b)|*.a;*.b|...". allSupportedEntry comes
		/// first: a complete "description|patterns" entry is used as given, a plain description is
		/// given all patterns of this info, and null or empty leaves it out. includeFileTypeEntries
		/// adds one entry per description, includeAllFilesEntry ends with "All files (*.*)|*.*".
		/// </summary>
		public string BuildFileDialogFilterString(string allSupportedEntry, bool includeAllFilesEntry, bool includeFileTypeEntries)
		{
			var entries = new List<string>();
			if (!string.IsNullOrEmpty(allSupportedEntry))
			{
				entries.Add(allSupportedEntry.Contains("|") ? allSupportedEntry : BuildEntry(allSupportedEntry, AllFilePatterns()));
			}
			if (includeFileTypeEntries)
			{
				foreach (string fileTypeDescription in fileTypeDescriptions)
				{
					entries.Add(BuildEntry(fileTypeDescription, fileTypeDescriptionToFilePatternListDictionary[fileTypeDescription]));
				}
			}
			if (includeAllFilesEntry)
			{
				entries.Add("All files (*.*)|*.*");
			}
			return string.Join("|", entries);
		}

		private void CheckNotLocked()
		{
			if (locked)
				throw new InvalidOperationException("This FileSupportInfo is locked.");
		}

		private IEnumerable<string> AllFilePatterns()
		{
			return fileTypeDescriptions
				.SelectMany(fileTypeDescription => fileTypeDescriptionToFilePatternListDictionary[fileTypeDescription])
				.Distinct(StringComparer.OrdinalIgnoreCase);
		}

		private static string BuildEntry(string description, IEnumerable<string> filePatterns)
		{
			string patterns = string.Join(";", filePatterns);
			return description + " (" + patterns + ")|" + patterns;
		}

		private static bool MatchesPattern(string fileName, string filePattern)
		{
			string regex = "^" + Regex.Escape(filePattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(fileName, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}
	}
}
