/// <summary>
/// A BCC - a command class.
/// A MachineParameterChange is a set of instructions that means a cell is going to change a parameter.
/// When pumped through a machine's reparameterise() method, the machine's parameter is changed (this happens a lot)
/// </summary>

namespace Wavelet_Tracker {
    public class MachineParameterChange {

	    public MachineParameter parameter;
	    public object newValue;
	    public string trackName;
	    public int playingPatt = 0;

	    public MachineParameterChange(MachineParameter mp, object o, string t, PlayingPattern pp) {
		    parameter = mp;
		    newValue = o;
		    trackName = t;
		    // Without a playing pattern playingPatt stays 0, so such changes all carry serial 0.
		    if (pp != null) playingPatt = pp.patternSerial;
	    }

	    /// <summary>
	    /// This is only used for debugging, no other bullshit.
	    /// </summary>
	    /// <returns></returns>
	    public override string ToString() {
		    // newValue must be non-null here, since ToString is called on it directly.
		    return parameter.parameterName + "="+newValue.ToString();
	    }
    }
}
