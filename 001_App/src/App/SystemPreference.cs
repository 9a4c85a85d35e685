using System;

namespace Wavelet_Tracker
{
    public enum ColumnFormat {
        Decimal,
        Note,
        Pattern,
        Switch
    }
    /// <summary>
    /// Holds info about a preference object
    /// </summary>
    public class SystemPreference
    {
        public string prefName;
        public object prefValue;
        public PreferenceOption[] prefOptions;

        public SystemPreference() {
        }

    }
}
