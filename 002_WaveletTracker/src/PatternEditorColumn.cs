using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class PatternEditorColumn
	{
		public EditingTrack trackInfo;
		public ColumnFormat columnFormat;
		public int NumDigits;
		public ArrayList ColumnData = new ArrayList();
		public PatternEditorColumn(EditingTrack trackInfo, ColumnFormat columnFormat, int numDigits, int rowCount)
		{
			this.trackInfo = trackInfo; this.columnFormat = columnFormat; NumDigits = numDigits;
		}
		public string GetRowString(int row) { return ""; }
		public object SetDigitDez(int row, int digitPos, int value) { return value; }
		public object setPattern(int row, string value) { return value; }
		public object SetNote(int row, int value, NoteEvent note) { return note; }
		public void clearData(int rows) { }
	}
}
