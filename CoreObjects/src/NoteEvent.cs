namespace Wavelet_Tracker
{
	/// <summary>
	/// A note of a scale, as typed in a pattern and passed to a machine's note parameter.
	/// A note of -1 is empty, -4 is a note off.
	/// </summary>
	public class NoteEvent:SoundEvent
	{
		public string scaleName;
		public int note;
		public int fineTune;

		/// <summary>
		/// Start and end are both time, so a note takes no duration.
		/// </summary>
		public NoteEvent(long time,string scaleName,int note,int fineTune)
		:base(time,time,EventType.STANDARD_NOTE)
		{
			this.scaleName=scaleName;
			this.note=note;
			this.fineTune=fineTune;
		}

		public override string ToString()
		{
			// Rendering depends on the scale, note and fine tune.
			return ScaleDefinition.getNoteName(scaleName,note,fineTune);
		}
	}
}
