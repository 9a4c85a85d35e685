namespace Wavelet_Tracker
{
	/// <summary>
	/// A request to generate audio over a span of time.
	/// </summary>
	public class AudioCommand :SoundEvent
	{
		/// <summary>
		/// The second argument is a duration; the end time is start plus length.
		/// </summary>
		public AudioCommand(long start,long length) : base(start,start+length, EventType.GENERATE_AUDIO) {
		}

		public override string ToString() {
			return "AUDIO: "+App.timeStr(startTime)+" -> "+App.timeStr(endTime);
		}
	}
}
