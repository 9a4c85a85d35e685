using System;
using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>
	/// A column of a PatternEditor: the values of one track's parameter, a row each.
	/// Decimal and Switch cells hold ints, Pattern cells pattern names, Note cells NoteEvents.
	/// </summary>
	public class PatternEditorColumn
	{
		/// <summary>
		/// The track this column shows.
		/// </summary>
		public EditingTrack trackInfo;
		/// <summary>
		/// How the cells are shown and edited.
		/// </summary>
		public ColumnFormat columnFormat;
		/// <summary>
		/// Width of the column in characters.
		/// </summary>
		public int NumDigits;
		/// <summary>
		/// The cell values, a row each.
		/// </summary>
		public ArrayList ColumnData = new ArrayList();

		/// <summary>
		/// Rows start empty, so the column holds exactly rowCount cells from the start.
		/// </summary>
		public PatternEditorColumn(EditingTrack trackInfo, ColumnFormat columnFormat, int numDigits, int rowCount)
		{
			this.trackInfo = trackInfo;
			this.columnFormat = columnFormat;
			NumDigits = numDigits;
			clearData(rowCount);
		}

		/// <summary>
		/// Empties every cell.
		/// </summary>
		/// <param name="rows">Number of rows the column has.</param>
		public void clearData(int rows)
		{
			// Every cell gets its format's empty value, so GetRowString and the setters can cast a
			// cell without a null check.
			ColumnData.Clear();
			for (int i = 0; i < rows; i++) {
				if (columnFormat == ColumnFormat.Note)
					ColumnData.Add(new NoteEvent(0, "Semitone Scale", PatternEditor.VALUE_EMPTY, 0));
				else if (columnFormat == ColumnFormat.Pattern)
					ColumnData.Add(PatternEditor.VALUE_EMPTY_P);
				else
					ColumnData.Add(PatternEditor.VALUE_EMPTY);
			}
		}

		/// <summary>
		/// The text of a cell, at least NumDigits characters; '.' and ' ' are blanks.
		/// </summary>
		/// <param name="row">Row of the cell.</param>
		public string GetRowString(int row)
		{
			object data = ColumnData[row];
			if (columnFormat == ColumnFormat.Note) {
				NoteEvent note = (NoteEvent) data;
				// Tested ahead of the negative check below, so a note-off cell shows "OFF" rather
				// than dots.
				if (note.note == PatternEditor.VALUE_OFF)
					return "OFF".PadRight(NumDigits, '.');
				if (note.note < 0)
					return new string('.', NumDigits);
				return note.ToString().PadRight(NumDigits, '.');
			}
			if (columnFormat == ColumnFormat.Pattern)
				return ((string) data).PadRight(NumDigits, ' ');
			if ((int) data < 0)
				return new string('.', NumDigits);
			// Zero-padded on the left, e.g. 7 with NumDigits 3 gives "007"; a value longer than
			// NumDigits is not cut.
			return ((int) data).ToString().PadLeft(NumDigits, '0');
		}

		/// <summary>
		/// Sets the decimal digit at digitPos (0 = leftmost) of a cell.
		/// </summary>
		/// <param name="row">Row of the cell.</param>
		/// <param name="digitPos">Digit to set.</param>
		/// <param name="value">Digit, or VALUE_EMPTY, VALUE_BACKSPACE, VALUE_INSERT.</param>
		/// <returns>The cell's new value, or the special value given.</returns>
		public object SetDigitDez(int row, int digitPos, int value)
		{
			// Backspace and insert leave the cell as it is; the value is only passed back to the
			// caller.
			if (value == PatternEditor.VALUE_BACKSPACE || value == PatternEditor.VALUE_INSERT)
				return value;
			if (value >= 0) {
				// An empty (negative) cell counts as 0, so a digit typed into it starts from zero.
				// E.g. NumDigits 3, digitPos 1 gives place 10; old 257 and value 9 give 257 - 50 +
				// 90 = 297.
				int old = Math.Max(0, (int) ColumnData[row]);
				int place = (int) Math.Pow(10, NumDigits - 1 - digitPos);
				value = old - (old / place % 10) * place + value * place;
			}
			// Any other value, such as VALUE_EMPTY, is stored unchanged.
			ColumnData[row] = value;
			return value;
		}

		/// <summary>
		/// Sets the pattern cued in a cell.
		/// </summary>
		/// <param name="row">Row of the cell.</param>
		/// <param name="value">Pattern name, VALUE_EMPTY_P, VALUE_BACKSPACE_P or VALUE_INSERT_P.</param>
		/// <returns>The value given.</returns>
		public object setPattern(int row, string value)
		{
			if (!value.Equals(PatternEditor.VALUE_BACKSPACE_P) && !value.Equals(PatternEditor.VALUE_INSERT_P))
				ColumnData[row] = value;
			return value;
		}

		/// <summary>
		/// Sets the note of a cell.
		/// </summary>
		/// <param name="row">Row of the cell.</param>
		/// <param name="value">Note number, or VALUE_EMPTY, VALUE_BACKSPACE, VALUE_INSERT, VALUE_OFF.</param>
		/// <param name="note">The edited note when only its fine tune changed, else null.</param>
		/// <returns>The cell's new NoteEvent (its note is the special value for backspace and insert).</returns>
		public object SetNote(int row, int value, NoteEvent note)
		{
			NoteEvent old = (NoteEvent) ColumnData[row];
			if (note == null)
				note = new NoteEvent(0, old.scaleName, value, (value > 0 && old.note > 0) ? old.fineTune : 0);
			// For backspace and insert the cell is left alone, but the returned NoteEvent still
			// carries the special value.
			if (value != PatternEditor.VALUE_BACKSPACE && value != PatternEditor.VALUE_INSERT)
				ColumnData[row] = note;
			return note;
		}
	}
}
