using System;

namespace Wavelet_Tracker
{
    public enum ColumnFormat {
        Decimal,
        Note,
        Pattern,
        Switch,
        // names used by the editors of other versions
        Value = Decimal, HEX = Decimal, Integer = Decimal, NOTEMACHINE = Note,
        Text = Pattern, PAT = Pattern, Boolean = Switch, INT = Switch
    }
    /// <summary>
    /// Holds info about a preference object
    /// </summary>
    public class SystemPreference
    {
        public string prefName;
        /// <summary>
        /// The type of the default value is the type that loadPreferences and ConfigDialog convert
        /// text to.
        /// </summary>
        public object prefValue;
        public PreferenceOption[] prefOptions;

        public SystemPreference() {
        }

    }
}
