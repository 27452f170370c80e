using System.Collections.Generic;
using System.IO;

namespace ObvoLin.Localization {
	/// <summary>
	/// The game's string table: Strings.tsv, one "key&lt;tab&gt;text" a line, embedded in this
	/// assembly and read on first use.
	/// </summary>
	public static class Localization {
		const string TABLE = "ObvoLin.Localization.Strings.tsv";

		static Dictionary<string, string> m_table;

		/// <summary>
		/// A key the table lacks comes back as itself, so it shows where a text is missing.
		/// </summary>
		public static string GetLocalizedText(string key) {
			if(m_table == null)
				m_table = Load();

			return m_table.TryGetValue(key, out string text) ? text : key;
		}

		static Dictionary<string, string> Load() {
			var table = new Dictionary<string, string>();
			using(var reader = new StreamReader(typeof(Localization).Assembly.GetManifestResourceStream(TABLE))) {
				string line;
				while((line = reader.ReadLine()) != null) {
					int tab = line.IndexOf('\t');
					if(tab > 0)
						table[line.Substring(0, tab)] = line.Substring(tab + 1);
				}
			}
			return table;
		}
	}
}
