///<summary>
/// A machine parameter that holds discrete ints.
///</summary>

namespace Wavelet_Tracker {
    public class MachineParameterSample : MachineParameterDiscrete {

        /// <summary>
        /// Default 0 and maximum 999 are fixed; only name and group vary.
        /// </summary>
        public MachineParameterSample(string name, int groupID) : base(name, groupID, 0, 999) {}

	}
}
