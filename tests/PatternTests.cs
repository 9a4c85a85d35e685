/*
 * Exercises the pattern and arrangement editing path end to end. PatternEditorColumn turns typed
 * digits, notes and cue names into values. dataChanged hands those values to the PatternManager or
 * ArrangementManager handler by reflection. The cut, copy, paste, interpolate and transpose tools
 * work on arrays of EditingTrack. xUnit builds a new instance for every test, so each test starts
 * from the constructor's fresh pattern for TestMachine. command writes Command nodes straight into
 * a track and valueAt reads them back by row, so most checks compare stored values rather than
 * shown text.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	public class PatternTests : AppTest
	{
		/// <summary>A machine with the parameters of the templates: global volume, level and switch, a note per track.</summary>
		class TestMachine : MachinePlaybackBase
		{
			public TestMachine() : base("Test Type", "Tests", 1, "Synth") {}
			protected override void endSetupParametersImpl()
			{
				// column() matches these by parameterName, so a column asked for "Level" on the
				// notes track still uses this discrete parameter.
				parameters = new MachineParameter[] { new MachineParameterContinuous("Volume", 0, 0.5f),
					new MachineParameterDiscrete("Level", 0, 0, 999), new MachineParameterSwitch("On", 0, false), new MachineParameterNote("Note", 1) };
			}
			/// <summary>
			/// The playback hooks do nothing, because the tests only need the parameter list and
			/// the machine's name.
			/// </summary>
			protected override void endSetupInputOutputImpl() {}
			protected override void endSeekImpl(long seekTime) {}
			protected override void endTickImpl(ArrayList parameterChanges) {}
			protected override void endProductionImpl(long interval) {}
			public override string toShortString() { return machineName; }
		}

		/// <summary>
		/// createNewPattern and the cue-key check in the arrangement test both take this machine.
		/// </summary>
		TestMachine machine = new TestMachine();
		CompositionNode pattern, global, notes;

		public PatternTests()
		{
			// getPatterns()[0] is taken as the new pattern, so the composition is expected to hold
			// no other pattern at this point.
			App.shortcuts.createNewPattern(machine);
			pattern = (CompositionNode)App.shortcuts.getPatterns()[0];
			// The tests treat the first Pattern Track child as the global track and the second as
			// the track that holds notes.
			global = pattern.getChildren("Pattern Track")[0];
			notes = pattern.getChildren("Pattern Track")[1];
		}

		/// <summary>A column as PatternManager.addColumn and ArrangementManager.setupColumns make it.</summary>
		PatternEditorColumn column(ColumnFormat format, int digits, CompositionNode track, string param)
		{
			// A name found among the machine's parameters gives a pattern column rooted at the
			// pattern; the last argument, 64, is passed the same way on both paths.
			foreach (MachineParameter p in machine.parameters)
				if (p.parameterName == param) return new PatternEditorColumn(new EditingTrack(track, p, (string)track.getAttribute("TrackName"), pattern), format, digits, 64);
			// Any other name is an arrangement column on a dummy parameter: "Tempo TPDB" becomes a
			// Tempo column named after the parameter, and anything else, such as "Synth", becomes
			// a Pattern cue column named by the track's "Track Name", e.g. "Track #1".
			CompositionNode root = App.shortcuts.getArrangementRoot();
			ParameterType type = param == "Tempo TPDB" ? ParameterType.Tempo : ParameterType.Pattern;
			return new PatternEditorColumn(new EditingTrack(track, new MachineParameterDummy(param, type), type == ParameterType.Pattern ? (string)track.getAttribute("Track Name") : param, root), format, digits, 64);
		}

		/// <summary>Hands an edit to the DataChanged handler of a manager, as the PatternEditor does.</summary>
		void dataChanged(Type manager, PatternEditorColumn col, int row, object newValue, bool deleteCurrent)
		{
			// GetUninitializedObject builds the manager without running its constructor, so the
			// handler runs with every field at its default value.
			object m = FormatterServices.GetUninitializedObject(manager);
			// The object never went through its constructor, so it must not be finalized either.
			GC.SuppressFinalize(m);
			string handler = manager == typeof(PatternManager) ? "patternEditor_DataChanged" : "arrangementEditor_DataChanged";
			try {
				// The sender is null, and the inner exception is rethrown so that a failing
				// handler shows its own exception rather than the reflection wrapper.
				manager.GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, new object[] { null,
					new DataChangedEventArgs(row, col.trackInfo, col.columnFormat, newValue, deleteCurrent) });
			} catch (TargetInvocationException e) { throw e.InnerException; }
		}

		/// <summary>
		/// Builds a Command node for one row and stores it with setPatternCommand; note commands
		/// also get a zero "Note Finetune" attribute.
		/// </summary>
		CompositionNode command(CompositionNode track, string param, object value, int index)
		{
			CompositionNode c = new CompositionNode("Command");
			c.setAttribute("Index", index); c.setAttribute("Parameter", param); c.setAttribute("Value", value);
			if (param == "Note") c.setAttribute("Note Finetune", 0);
			App.shortcuts.setPatternCommand(pattern, track, c);
			return c;
		}

		/// <summary>
		/// index.Equals(object) is true only for a boxed int of the same value, so an Index stored
		/// under another numeric type is not found, and an empty row gives null.
		/// </summary>
		object valueAt(CompositionNode track, string param, int index)
		{
			foreach (CompositionNode c in App.shortcuts.getTrackData(track, param))
				if (index.Equals(c.getAttribute("Index"))) return c.getAttribute("Value");
			return null;
		}

		[Fact]
		public void digitsTypedIntoAValueCellSetThatDigitOfTheValue()
		{
			PatternEditorColumn level = column(ColumnFormat.Value, 3, global, "Level");
			Assert.Equal("...", level.GetRowString(2));
			// Digit position 0 is the hundreds place of a three-digit column: 5 there gives 500, 7
			// in position 2 gives 507, and 4 in position 0 then gives 407.
			Assert.Equal(500, level.SetDigitDez(2, 0, 5));
			Assert.Equal(507, level.SetDigitDez(2, 2, 7));
			Assert.Equal(407, level.SetDigitDez(2, 0, 4));
			Assert.Equal("407", level.GetRowString(2));
			PatternEditorColumn on = column(ColumnFormat.Boolean, 3, global, "On");
			Assert.Equal(1, on.SetDigitDez(0, 2, 1));
			Assert.Equal(0, on.SetDigitDez(0, 2, 0));
			// VALUE_EMPTY clears the cell: the returned value is -1 and the row shows dots again.
			Assert.Equal(-1, level.SetDigitDez(2, 1, PatternEditor.VALUE_EMPTY));
			Assert.Equal("...", level.GetRowString(2));
		}

		[Fact]
		public void noteKeysOctaveAndFineTuneMakeTheNoteShownInSevenCharacters()
		{
			PatternEditorColumn note = column(ColumnFormat.Note, 7, notes, "Note");
			Assert.Equal(".......", note.GetRowString(0));
			NoteEvent c6 = (NoteEvent)note.SetNote(0, 6 * 12 + 3, null);	// 'z' at octave 6
			Assert.Equal("C 06+00", note.GetRowString(0));
			c6.fineTune = -25;	// the fine-tune digits edit the cell's own NoteEvent
			// Passing the cell's existing event back returns that same instance, not a new one.
			Assert.Same(c6, note.SetNote(0, 1, c6));
			note.SetNote(0, 4 * 12 + 3, null);	// the octave digit keeps the fine tune
			Assert.Equal("C 04-25", note.GetRowString(0));
			// A note-off keeps VALUE_OFF as its note and is shown with the letters OFF.
			Assert.Equal(PatternEditor.VALUE_OFF, ((NoteEvent)note.SetNote(1, PatternEditor.VALUE_OFF, null)).note);
			Assert.StartsWith("OFF", note.GetRowString(1));
		}

		[Fact]
		public void valuesAndNotesGoIntoThePatternAndBackspaceAndInsertMoveItsRows()
		{
			PatternEditorColumn note = column(ColumnFormat.Note, 7, notes, "Note");
			// Notes 41, 42, 43 and 103 land in rows 1, 2, 3 and 63.
			foreach (int row in new int[] { 1, 2, 3, 63 }) command(notes, "Note", 40 + row, row);
			// The note-off is stored in the pattern as -4.
			dataChanged(typeof(PatternManager), note, 4, note.SetNote(4, PatternEditor.VALUE_OFF, null), true);
			Assert.Equal(-4, valueAt(notes, "Note", 4));
			// Backspace at row 2 deletes 42 and pulls every later row up one: 43 moves to 2, -4 to
			// 3 and 103 from 63 to 62, which leaves 63 empty.
			dataChanged(typeof(PatternManager), note, 2, note.SetNote(2, PatternEditor.VALUE_BACKSPACE, null), true);
			Assert.Equal(new object[] { 41, 43, -4, 103, null }, new object[] { valueAt(notes, "Note", 1), valueAt(notes, "Note", 2),
				valueAt(notes, "Note", 3), valueAt(notes, "Note", 62), valueAt(notes, "Note", 63) });
			// Insert at row 1 is sent with deleteCurrent false and pushes rows down one: row 1
			// empties, 41 moves to 2, 43 to 3 and 103 back to 63.
			dataChanged(typeof(PatternManager), note, 1, note.SetNote(1, PatternEditor.VALUE_INSERT, null), false);
			Assert.Equal(new object[] { null, 41, 43, 103 }, new object[] { valueAt(notes, "Note", 1), valueAt(notes, "Note", 2),
				valueAt(notes, "Note", 3), valueAt(notes, "Note", 63) });
		}

		[Fact]
		public void patternsAreCuedAndTempoTypedInTheArrangementWhichSavesAndOpensTheSame()
		{
			CompositionNode track = new CompositionNode("Machine Track");
			track.setAttribute("Track Name", "Track #1"); track.setAttribute("Machine Name", "Synth");
			App.shortcuts.getMachineTrackRoot().addChild(track);
			PatternEditorColumn cues = column(ColumnFormat.Text, 12, track, "Synth");
			PatternEditorColumn tempo = column(ColumnFormat.Integer, 4, App.shortcuts.getArrangementRoot(), "Tempo TPDB");
			// Pattern #1 is cued at rows 0 and 4.
			dataChanged(typeof(ArrangementManager), cues, 0, cues.setPattern(0, "Pattern #1"), true);
			dataChanged(typeof(ArrangementManager), cues, 4, cues.setPattern(4, "Pattern #1"), true);
			// This first digit is only kept by the column; the next call returns 12 from both
			// digits, and only that value reaches the arrangement.
			tempo.SetDigitDez(0, 2, 1);
			dataChanged(typeof(ArrangementManager), tempo, 0, tempo.SetDigitDez(0, 3, 2), true);
			// The text column pads the name to its twelve characters.
			Assert.Equal("Pattern #1  ", cues.GetRowString(0));
			Assert.Equal("0012", tempo.GetRowString(0));
			// The three edits: insert at cue row 1 moves the row-4 cue to 5, insert at tempo row 0
			// moves the tempo 12 to row 1, and backspace at row 0 removes the row-0 cue and pulls
			// the row-5 cue back to 4.
			dataChanged(typeof(ArrangementManager), cues, 1, cues.setPattern(1, PatternEditor.VALUE_INSERT_P), false);
			dataChanged(typeof(ArrangementManager), tempo, 0, tempo.SetDigitDez(0, 0, PatternEditor.VALUE_INSERT), false);
			dataChanged(typeof(ArrangementManager), cues, 0, cues.setPattern(0, PatternEditor.VALUE_BACKSPACE_P), true);

			// saveFile takes the folder and the file name apart, so the folder ends with a
			// separator.
			string dir = Path.Combine(home, "saved") + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir);
			App.saveFile(dir, "song.wtm", false);
			App.loadFile(dir + "song.wtm");
			CompositionNode cue = (CompositionNode)App.shortcuts.getArrangementTrackCues("Synth", "Track #1")[0];
			// After reopening, the single cue left sits at index 4 and the tempo 12 at index 1, as
			// traced above.
			Assert.Equal(new object[] { 4, "Pattern #1" }, new object[] { cue.getAttribute("Index"), cue.getAttribute("Pattern Name") });
			CompositionNode tpdb = (CompositionNode)App.shortcuts.getTempoTPDBTrack()[0];
			Assert.Equal(new object[] { 1, 12 }, new object[] { tpdb.getAttribute("Index"), tpdb.getAttribute("Tempo TPDB") });
			Assert.Single(App.shortcuts.getArrangementTrackCues("Synth", "Track #1"));
			Assert.Equal("Pattern #1", ((CompositionNode)App.shortcuts.getPatterns()[0]).getAttribute("Pattern Name"));
			// the cue keys 1-0 then q-y pick the machine's patterns, typed without Shift
			CompositionNode synth = new CompositionNode("Machine"), definition = new CompositionNode("Machine Definition");
			synth.setAttribute("Machine Name", "Synth"); definition.setAttribute("Machine Type", "Test Type");
			synth.addChild(definition); App.shortcuts.getMachineRoot().addChild(synth);
			// With the one reopened pattern these make eleven patterns for Synth, so the eleventh
			// cue key, q, picks index 10.
			for (int n = 0; n < 10; n++) App.shortcuts.createNewPattern(machine);
			object editor = FormatterServices.GetUninitializedObject(typeof(PatternEditor));
			GC.SuppressFinalize(editor);
			// Reflection writes the method's out or ref argument back into this array, so key[2]
			// receives the chosen pattern name.
			object[] key = { Gdk.Key.q, "Synth", null };
			Assert.True((bool)typeof(PatternEditor).GetMethod("Key2Pat", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, key));
			Assert.Equal(((CompositionNode)App.shortcuts.getPatterns("Synth")[10]).getAttribute("Pattern Name"), key[2]);
		}

		[Fact]
		public void copyAndPasteInTheArrangementTakeCuesAndTempoBesideMachineTracks()
		{
			CompositionNode track = new CompositionNode("Machine Track");
			track.setAttribute("Track Name", "Track #1"); track.setAttribute("Machine Name", "Synth");
			App.shortcuts.getMachineTrackRoot().addChild(track);
			// Column 0 holds the Synth cues and column 1 the tempo.
			EditingTrack[] columns = { column(ColumnFormat.Text, 12, track, "Synth").trackInfo,
				column(ColumnFormat.Integer, 4, App.shortcuts.getArrangementRoot(), "Tempo TPDB").trackInfo };
			CompositionNode cue = new CompositionNode("Track Command");
			cue.setAttribute("Index", 1); cue.setAttribute("Pattern Name", "Pattern #1");
			App.shortcuts.setArrangementTrackCue("Synth", "Track #1", cue);
			CompositionNode tempo = new CompositionNode("Track Command");
			tempo.setAttribute("Index", 2); tempo.setAttribute("Tempo TPDB", 120);
			App.shortcuts.getTempoTPDBTrackRoot().addChild(tempo);
			// Rows 0 to 3 of both columns are copied and pasted from row 10, so the cue at 1 gains
			// a copy at 11 and the tempo at 2 a copy at 12.
			new CopyEditingTool().run(0, 0, 1, 3, columns);
			new PasteEditingTool().run(0, 10, 0, 10, columns);
			ArrayList cues = App.shortcuts.getArrangementTrackCues("Synth", "Track #1");
			Assert.Equal(new object[] { 1, 11 }, new object[] { ((CompositionNode)cues[0]).getAttribute("Index"), ((CompositionNode)cues[1]).getAttribute("Index") });
			Assert.Equal(12, ((CompositionNode)App.shortcuts.getTempoTPDBTrack()[1]).getAttribute("Index"));
		}

		/// <summary>
		/// The order sets the column numbers the tools take: 0 Volume, 1 Level, 2 On, 3 Note; each
		/// call builds fresh columns.
		/// </summary>
		EditingTrack[] tracks()
		{
			return new EditingTrack[] { column(ColumnFormat.Value, 4, global, "Volume").trackInfo, column(ColumnFormat.Value, 3, global, "Level").trackInfo,
				column(ColumnFormat.Boolean, 3, global, "On").trackInfo, column(ColumnFormat.Note, 7, notes, "Note").trackInfo };
		}

		[Fact]
		public void cutCopyAndPasteMoveTheSelectedCommands()
		{
			command(global, "Level", 7, 0); command(notes, "Note", 40, 1);
			// Columns 1 to 3 and rows 0 to 1 hold Level 7 at row 0 and note 40 at row 1.
			new CutEditingTool().run(1, 0, 3, 1, tracks());
			Assert.Null(valueAt(global, "Level", 0)); Assert.Null(valueAt(notes, "Note", 1));
			// The paste is run by a different tool instance from the cut, so the clipboard
			// outlives the tool that filled it; pasting at row 8 puts Level at 8 and the note at
			// 9.
			new PasteEditingTool().run(1, 8, 1, 8, tracks());
			new CopyEditingTool().run(1, 8, 3, 9, tracks());
			new PasteEditingTool().run(1, 16, 1, 16, tracks());
			Assert.Equal(new object[] { 7, 40, 7, 40 }, new object[] { valueAt(global, "Level", 8), valueAt(notes, "Note", 9),
				valueAt(global, "Level", 16), valueAt(notes, "Note", 17) });
		}

		[Fact]
		public void interpolateFillsValuesBetweenTheEndsOfTheSelectionButNotSwitchesOnGlobalAndTrackColumns()
		{
			EditingTrack[] perTrack = { tracks()[1], column(ColumnFormat.Value, 3, notes, "Level").trackInfo };
			command(notes, "Level", 10, 0); command(notes, "Level", 810, 8);
			// Only column 1, the notes Level, is interpolated from 10 at row 0 to 810 at row 8;
			// the steps grow along the rows, giving 18, 93 and 471.
			new LogInterpolateEditingTool().run(1, 0, 1, 8, perTrack);
			Assert.Equal(new object[] { 18, 93, 471 }, new object[] { valueAt(notes, "Level", 1), valueAt(notes, "Level", 4), valueAt(notes, "Level", 7) });

			command(global, "Volume", 0.2f, 0); command(global, "Volume", 0.6f, 4);
			command(global, "Level", 0, 0); command(global, "Level", 12, 4);
			command(global, "On", true, 0); command(global, "On", false, 4);
			// Linear interpolation over rows 0 to 4: Volume at row 3 is 0.2 + 0.4 × 3/4 = 0.5, and
			// Level rises 0, 3, 6, 9, 12, but the switch column is left empty between its ends.
			new InterpolateEditingTool().run(0, 0, 2, 4, tracks());
			Assert.Equal(0.5f, (float)valueAt(global, "Volume", 3), 4);
			Assert.Equal(new object[] { 3, 6, 9, null }, new object[] { valueAt(global, "Level", 1), valueAt(global, "Level", 2),
				valueAt(global, "Level", 3), valueAt(global, "On", 2) });
		}

		[Fact]
		public void transposeMovesNotesBySemitonesAndValuesByOneShownUnit()
		{
			command(notes, "Note", 40, 0); command(notes, "Note", PatternEditor.VALUE_OFF, 1); command(global, "Volume", 5000 / 9999f, 0);
			// The note 40 rises one semitone to 41, the note-off stays -4, and Volume rises one
			// unit of its four-digit column, from 5000/9999 to 5001/9999.
			new TransposeUpEditingTool().run(0, 0, 3, 1, tracks());
			Assert.Equal(new object[] { 41, -4 }, new object[] { valueAt(notes, "Note", 0), valueAt(notes, "Note", 1) });
			Assert.Equal(5001, (int)((float)valueAt(global, "Volume", 0) * 9999.9));
			// Only column 3, row 0, moves down, so 41 goes back to 40.
			new TransposeDownEditingTool().run(3, 0, 3, 0, tracks());
			Assert.Equal(40, valueAt(notes, "Note", 0));
		}

		[Fact]
		public void aClonedPatternIsIndependentAndDeletingAPatternRemovesItsCues()
		{
			command(notes, "Note", 40, 0);
			App.shortcuts.clonePattern(pattern);
			CompositionNode clone = (CompositionNode)App.shortcuts.getPatterns()[1];
			CompositionNode cloneNotes = clone.getChildren("Pattern Track")[1];
			((CompositionNode)App.shortcuts.getTrackData(cloneNotes, "Note")[0]).setAttribute("Value", 41);
			Assert.Equal(40, valueAt(notes, "Note", 0));
			Assert.NotEqual(pattern.getAttribute("Pattern Name"), clone.getAttribute("Pattern Name"));

			CompositionNode track = new CompositionNode("Machine Track");
			track.setAttribute("Machine Name", "Synth"); track.setAttribute("Track Name", "Track #1");
			App.shortcuts.getMachineTrackRoot().addChild(track);
			CompositionNode cue = new CompositionNode("Track Command");
			cue.setAttribute("Index", 0); cue.setAttribute("Pattern Name", clone.getAttribute("Pattern Name"));
			App.shortcuts.setArrangementTrackCue("Synth", "Track #1", cue);
			// as the Delete button does
			App.shortcuts.removePatternData(clone);
			// Removing the pattern data alone would leave the cue that names the clone, so its
			// cues are removed by name as well.
			App.shortcuts.removeMachinePatternCues("Synth", (string)clone.getAttribute("Pattern Name"));
			Assert.Single(App.shortcuts.getPatterns());
			Assert.Empty(App.shortcuts.getMachinePatternCues("Synth"));
		}
	}
}
