using System;
using System.Collections;
using System.Globalization;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Base of the program's parts (composition, catalogue, audio, GUI). Each keeps a list of
	/// preferences that persist under its own name through Preferences.
	/// </summary>
	public abstract class Subsystem
	{
		/// <summary>
		/// The name is both the config section that preferences are stored under and the header
		/// ConfigDialog shows.
		/// </summary>
		public string subsystemName;
		public ArrayList systemPrefs = new ArrayList();

		public Subsystem(string name) {
			subsystemName = name;
		}

		/// <summary>
		/// Reads the stored value of each preference; a value missing or unreadable keeps its
		/// default, is stored again and flags a configuration failure.
		/// </summary>
		public void loadPreferences() {
			if (!Preferences.configExists(subsystemName)) Preferences.createConfig(subsystemName);
			foreach (SystemPreference pref in systemPrefs) {
				object val = null;
				try {
					string stored = Preferences.getConfigString(subsystemName, pref.prefName);
					// Stored text is decoded, then converted to the type of the default value,
					// with the invariant culture that setPreference writes with. So "1.5" reads
					// the same under any locale.
					if (stored != null) val = Convert.ChangeType(decode(stored), pref.prefValue.GetType(), CultureInfo.InvariantCulture);
				} catch (Exception) { }
				// A missing entry or a failed conversion keeps the default, writes it back and
				// flags the failure.
				if (val == null) {
					App.configurationFailure = true;
					setPreference(pref.prefName, pref.prefValue);
				} else pref.prefValue = val;
			}
		}

		public object getPreference(string name) {
			foreach (SystemPreference pref in systemPrefs) {
				if (pref.prefName.Equals(name)) return pref.prefValue;
			}
			return null;
		}

		public void setPreference(string name, object value) {
			foreach (SystemPreference pref in systemPrefs) {
				if (pref.prefName.Equals(name)) pref.prefValue = value;
			}
			// A name not in systemPrefs is still written to the config.
			Preferences.setConfigString(subsystemName, name, encode(Convert.ToString(value, CultureInfo.InvariantCulture)));
		}

		// the config file holds a name=value a line
		private static string encode(string s) {
			// The backslash must be escaped first, or the backslashes added for newlines and '='
			// would be escaped again. For example, "a=b" is stored as "a\eb".
			return s.Replace("\\", "\\b").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");
		}

		private static string decode(string s) {
			// This undoes encode in reverse order, with \b last. So a stored "\bn" comes back as a
			// backslash and 'n', not as a newline.
			return s.Replace("\\e", "=").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\b", "\\");
		}

		public abstract bool initialise();
	}
}
