/*
 * Pairs a name with an option value for a preference; its text form is the name alone, so the
 * value never appears in it.
 */
namespace Wavelet_Tracker
{
    /// <summary>
    /// Possible options for preferences
    /// </summary>
    public class PreferenceOption
    {
        public string optionName;
        public object optionVal;
        public PreferenceOption(string name, object val) {
            optionName = name;
            optionVal = val;
        }

        public override string ToString()
        {
            return  optionName;
        }
    }
}
