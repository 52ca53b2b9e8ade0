// Stand-in for I2 Localization: ScriptLocalization.Get(term) serves English terms from the shipped
// data/terms.txt ("Term=Text" per line, '#' starts a comment line).
using System;
using System.Collections.Generic;
using System.IO;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		static Dictionary<string, string> terms;

		// A term missing from the file comes back as its own name, so the gap shows on screen.
		public static string Get(string term) {
			if (terms == null) terms = Load();
			string text;
			return term != null && terms.TryGetValue(term, out text) ? text : term;
		}

		static Dictionary<string, string> Load() {
			var loaded = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(Path.Combine(LocalizationManager.DataFolder(), "terms.txt"))) {
				int split = line.IndexOf('=');
				if (line.StartsWith("#") || split <= 0) continue;
				loaded[line.Substring(0, split)] = line.Substring(split + 1).Replace("\\n", "\n");
			}
			return loaded;
		}
	}

	public static class LocalizationManager
	{
		// Only the English terms ship.
		public static string CurrentLanguageCode { get { return "en"; } }

		// The data folder ships beside the program or in a folder above it (the repository root).
		internal static string DataFolder() {
			for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent) {
				string data = Path.Combine(folder.FullName, "data");
				if (File.Exists(Path.Combine(data, "terms.txt"))) return data;
			}
			throw new FileNotFoundException("data/terms.txt not found above " + AppContext.BaseDirectory);
		}
	}
}
