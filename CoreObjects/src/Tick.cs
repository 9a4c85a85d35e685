namespace Wavelet_Tracker
{
	/// <summary>
	/// Holds Ticks with times and indices
	/// </summary>
	public class Tick
    {
		public long time;
		public int index;
		/// <summary>
		/// Both values are stored as given, with no range check.
		/// </summary>
		public Tick(long t, int i) {
			time = t;
			index = i;
		}
	}
}
