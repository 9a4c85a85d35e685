namespace Wavelet_Tracker
{
	/// <summary>
	/// Pairs a sound event with the playing pattern it came from.
	/// </summary>
	public class TimeSlicedEvent
	{
		public PlayingPattern pp;
		public SoundEvent evt;
		/// <summary>
		/// The event is kept by reference, so later changes to it show here.
		/// </summary>
		public TimeSlicedEvent(PlayingPattern p, SoundEvent e) {
			pp = p;
			evt = e;
		}
	}
}
