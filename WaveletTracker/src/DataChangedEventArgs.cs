using System;

namespace Wavelet_Tracker
{
	/// <summary>
	/// What an edit changed in a PatternEditor: the row, the track, the column's format,
	/// the new value (-1 clear, -2 backspace, -3 insert, -4 note off) and whether the old
	/// command at that row goes.
	/// </summary>
	public class DataChangedEventArgs : EventArgs
	{
		public int yPos;
		public EditingTrack targetTrack;
		public ColumnFormat colFormat;
		/// <summary>
		/// Boxed. Check it against the negative codes above before using it as a value.
		/// </summary>
		public object newValue;
		public bool deleteCurrent;

		public DataChangedEventArgs(int yPos, EditingTrack targetTrack, ColumnFormat colFormat, object newValue, bool deleteCurrent)
		{
			this.yPos = yPos;
			this.targetTrack = targetTrack;
			this.colFormat = colFormat;
			this.newValue = newValue;
			this.deleteCurrent = deleteCurrent;
		}
	}

	/// <summary>
	/// The column the cursor of a PatternEditor moved to.
	/// </summary>
	public class ColumnChangedEventArgs : EventArgs
	{
		public PatternEditorColumn column;

		public ColumnChangedEventArgs(PatternEditorColumn column)
		{
			this.column = column;
		}
	}
}
