/// <summary>
/// A command that represents the end of a pattern.
/// </summary>

namespace Wavelet_Tracker {
    public class EndCommand : PatternEvent {

	    /// <summary>
	    /// Start and end are the same time, so an end marker has zero length.
	    /// </summary>
	    public EndCommand(long time, long intervalOffset) : base(time, time, EventType.COMMAND_SPECIAL) {
            this.intervalOffset = intervalOffset;
        }

        // Override the toString() method
        public override string ToString() {
		    return "END: " + App.timeStr(startTime);
	    }

    }
}
