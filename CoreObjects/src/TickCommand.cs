/// <summary>
/// A special event that is generated after a certain interval has passed in a pattern.
/// </summary>

namespace Wavelet_Tracker {
    public class TickCommand : PatternEvent {
	
		// The index of the actual tick.
		public int tickIndex = -1;
		public long tickLength = 0;
		public int tickNumber = -1;
		public int tickTimeSig = -1;

	    /// <summary>
	    /// Base times are passed as 0 and then overwritten from start and length below.
	    /// </summary>
	    public TickCommand(int tick, int timeSig, long length, long start, long offset) : base(0, 0, EventType.COMMAND_TICK) {
		    tickIndex = tick;
		    tickLength = length;
		    tickTimeSig = timeSig;
		    // Position within the bar: tick 9 with timeSig 4 gives tickNumber 1. A timeSig of 0
		    // throws.
		    tickNumber = tick % timeSig;
		    startTime = start;
		    endTime = start + length;
            intervalOffset = offset;
        }

        // Neater toString method - mainly for debugging.
        public override string ToString() {
		    return "TICK: #"+tickIndex+" @ "+App.timeStr(startTime)+",  Length: "+tickLength;
	    }
    }
}
