/// <summary>
/// Represents an event on a Pattern.
/// </summary>

namespace Wavelet_Tracker {
    public class PatternEvent : SoundEvent {

		// Offset from the start of the pattern (used for rendering)
		public long intervalOffset = 0;

	    /// <summary>
	    /// intervalOffset stays 0 unless a subclass or caller sets it afterwards.
	    /// </summary>
	    public PatternEvent(long start, long end, EventType type) : base(start, end, type) {}

    }
}
