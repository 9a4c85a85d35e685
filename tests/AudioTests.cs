using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	public class AudioTests : AppTest
	{
		/// <summary>
		/// Times are in nanoseconds: a beat is 250 ms and a row a quarter of it, 62.5 ms, so the
		/// 16-row song lasts 1000 ms.
		/// </summary>
		private const long ROW = 62500000L; // 240 beats a minute, 4 ticks a beat
		private CompositionNode pattern, noteTrack;

		private static CompositionNode node(string name, params object[] attributes) {
			CompositionNode n = new CompositionNode(name);
			// Arguments come in name, value pairs; an odd count throws on the missing value.
			for (int i = 0; i < attributes.Length; i += 2) n.setAttribute((string) attributes[i], attributes[i + 1]);
			return n;
		}

		/// <summary>
		/// A 16-row arrangement at 240 BPM, made as a user makes it: a master machine of a template's type, a new pattern
		/// of 4 rows with an A of 440 Hz on row 0 and a note off on row 2, cued on rows 0 and 8 of the machine's track.
		/// </summary>
		private string compose(string type) {
			MachineTests.withTemplates();
			App.shortcuts.insertMachine(0.1f, 0.1f, MachineTests.def(type));
			string name = type + " #1";
			App.shortcuts.getMachine(name).setAttribute("Master", true);
			App.shortcuts.setArrangementLength(16);
			App.shortcuts.getTempoBPDMTrackRoot().addChild(node("Track Command", "Index", 0, "Tempo BPDM", 240));
			App.compositionChangedRefresh();

			App.shortcuts.createNewPattern(App.audio.findMachineReflection(name));
			pattern = (CompositionNode) App.shortcuts.getPatterns(name)[0];
			pattern.setAttribute("Pattern Length", 4);
			// GroupNum 1 is the track that takes notes.
			noteTrack = App.shortcuts.getPatternTracks(pattern).Find(t => (int) t.getAttribute("GroupNum") == 1);
			App.shortcuts.setPatternCommand(pattern, noteTrack, node("Command", "Index", 0, "Parameter", "Note", "Value", 85, "Note Finetune", 0));
			App.shortcuts.setPatternCommand(pattern, noteTrack, node("Command", "Index", 2, "Parameter", "Note", "Value", -4, "Note Finetune", 0));

			App.shortcuts.getMachineTrackRoot().addChild(node("Machine Track", "Track Name", "Track #1", "Machine Name", name));
			// Row 0 covers 0 to 250 ms and row 8 covers 500 to 750 ms; the note off on row 2 ends
			// each after 125 ms.
			foreach (int row in new int[] { 0, 8 })
				App.shortcuts.setArrangementTrackCue(name, "Track #1", node("Track Command", "Index", row, "Pattern Name", pattern.getAttribute("Pattern Name")));
			App.compositionChangedRefresh();
			return name;
		}

		private static void waitFor(Func<bool> condition) {
			// Polls for up to 5 s, 500 times 10 ms, then asserts once more so a timeout fails the
			// test.
			for (int i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
			Assert.True(condition());
		}

		/// <summary>Plays the whole song to its end while recording it, and reads back the left channel of the WAV written.</summary>
		private float[] playAndRecord() {
			// A fresh folder for each recording, so the single WAV asserted below is this one.
			string dir = Path.Combine(home, "recordings-" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			App.audio.setPreference("Recording Directory", dir);
			App.audio.record();
			App.audio.play();
			waitFor(() => App.audio.state == PlayState.PLAYING);
			// the song stops itself at its end
			waitFor(() => App.audio.state == PlayState.RUNNING);
			// A second call to record stops it and closes the file.
			App.audio.record();

			string[] files = Directory.GetFiles(dir, "*.wav");
			Assert.Single(files);
			LibsndfileWrapper.SF_INFO info = new LibsndfileWrapper.SF_INFO();
			IntPtr file = LibsndfileWrapper.sf_open(files[0], LibsndfileWrapper.SFM_READ, ref info);
			Assert.Equal(2, info.channels);
			// At least 1 s of audio at 44100 Hz, the length of the song.
			Assert.True(info.frames >= 44100);
			float[] frames = new float[info.frames * 2];
			LibsndfileWrapper.sf_read_float(file, frames, frames.Length);
			LibsndfileWrapper.sf_close(file);
			float[] left = new float[info.frames];
			for (int i = 0; i < left.Length; i++) left[i] = frames[2 * i];
			return left;
		}

		// the RMS between two times in ms
		private static double rms(float[] frames, int fromMs, int toMs) {
			double sum = 0;
			// 44.1 samples a millisecond: 20 ms is sample 882. The range must lie within the
			// recording.
			int from = fromMs * 441 / 10, to = toMs * 441 / 10;
			for (int i = from; i < to; i++) sum += frames[i] * frames[i];
			return Math.Sqrt(sum / (to - from));
		}

		[Fact]
		public void playRecordsTheNotesWhereTheArrangementCuesThem()
		{
			compose("Event Based");

			float[] frames = playAndRecord();

			Assert.Equal(16 * ROW, App.window.totalTime);
			Assert.True(App.window.playTime >= 16 * ROW);
			// rows 0-1 and 8-9 sound, the others are silent
			Assert.True(rms(frames, 20, 110) > 0.05);
			Assert.True(rms(frames, 200, 480) < 0.001);
			Assert.True(rms(frames, 520, 610) > 0.05);
			Assert.True(rms(frames, 700, 1000) < 0.001);
		}

		[Fact]
		public void simplePCMPlaysWithTheSamplesItsParametersPick()
		{
			string name = compose("Simple PCM");
			// a square wave and an envelope that is full at once and silent after 50 ms, made in the Sample Bank
			WaveformSample wave = (WaveformSample) new WaveformSample().newInstance();
			wave.newSample(null);
			for (int i = 0; i < WaveformSample.waveformSize; i++) wave.sampleData[i] = i < 512 ? 0.5f : -0.5f;
			App.samples.setSample(1, wave);
			EnvelopeSample env = (EnvelopeSample) new EnvelopeSample().newInstance();
			env.newSample(null);
			env.PAHDSRO_Values = new float[] { 1, 1, 1, 0, 0, 0, 0 };
			env.PAHDSRO_Times = new long[] { 0, 10000000L, 40000000L, 50000000L, 60000000L, 70000000L, 80000000L };
			App.samples.setSample(2, env);
			App.shortcuts.getMachineParameter(name, "Waveform").setAttribute("Value", 1);
			App.shortcuts.getMachineParameter(name, "Envelope").setAttribute("Value", 2);
			App.compositionChangedRefresh();

			float[] frames = playAndRecord();

			// the square wave at full volume, for the envelope's 50 ms only, on rows 0 and 8
			Assert.InRange(rms(frames, 5, 35), 0.2, 0.3);
			// The envelope ends at 50 ms, well before the second cue at 500 ms.
			Assert.True(rms(frames, 60, 480) < 0.001);
			Assert.InRange(rms(frames, 505, 535), 0.2, 0.3);
			Assert.True(rms(frames, 560, 1000) < 0.001);
		}

		[Fact]
		public void aPatternAuditionsAtTheArrangementsTempo()
		{
			string name = compose("Event Based");
			waitFor(() => App.audio.state == PlayState.RUNNING);

			App.audio.triggerRealTime(App.audio.findMachineReflection(name), pattern);

			waitFor(() => App.window.volValue > 0.05);
			Stopwatch sounding = Stopwatch.StartNew();
			waitFor(() => App.window.volValue < 0.001);
			// the note off two rows on, not two rows of a second each
			Assert.InRange(sounding.ElapsedMilliseconds, 0, 1000);
		}

		[Fact]
		public void stopSilencesANoteThatRingsOnAndTheSongEnds()
		{
			compose("Event Based");
			foreach (CompositionNode command in App.shortcuts.getTrackData(noteTrack, "Note"))
				if ((int) command.getAttribute("Value") == -4) noteTrack.removeChild(command);

			App.audio.play();
			waitFor(() => App.audio.state == PlayState.PLAYING && App.window.volValue > 0.05);
			App.audio.stop();

			waitFor(() => App.window.volValue < 0.001);
			waitFor(() => App.audio.state == PlayState.RUNNING);
			// the note stays ended and the cue on row 8 never starts
			for (int i = 0; i < 60; i++, Thread.Sleep(10)) Assert.True(App.window.volValue < 0.001);
		}

		[Fact]
		public void masterTicksFollowTheTempoTracksFromTheStartMarker()
		{
			App.shortcuts.getTempoBPDMTrackRoot().addChild(node("Track Command", "Index", 0, "Tempo BPDM", 240));
			App.shortcuts.getTempoBPDMTrackRoot().addChild(node("Track Command", "Index", 4, "Tempo BPDM", 60));
			App.shortcuts.getTempoTPDBTrackRoot().addChild(node("Track Command", "Index", 5, "Tempo TPDB", 2));
			// From start marker 2: rows 2 and 3 take 1 ROW each. At 60 BPM, rows 4 and later take
			// 4 ROW. With 2 ticks a beat from row 5, a row takes 8 ROW, so row 6 comes at 6 + 8 =
			// 14 ROW.
			Tick[] ticks = TickGenerator.generateMasterTickTimes(2, 6);
			Assert.Equal(new int[] { 2, 3, 4, 5, 6 }, Array.ConvertAll(ticks, t => t.index));
			Assert.Equal(new long[] { 0, ROW, 2 * ROW, 6 * ROW, 14 * ROW }, Array.ConvertAll(ticks, t => t.time));
			// Ticks for 4 rows are 5 times, the last marking the pattern's end, all offset by the
			// start time of 1000.
			ticks = TickGenerator.generatePatternTickTimes(node("Pattern", "Pattern Length", 4), ROW, 1000);
			Assert.Equal(new long[] { 1000, 1000 + ROW, 1000 + 2 * ROW, 1000 + 3 * ROW, 1000 + 4 * ROW }, Array.ConvertAll(ticks, t => t.time));
		}

		[Fact]
		public void removingAKeyFromTheEventTreeTakesItsDuplicatesAndKeepsThoseOfTheNodeMovedUp()
		{
			AVLDictionary tree = new AVLDictionary();
			tree.insert("a", 20); tree.insert("a2", 20); tree.insert("b", 10); tree.insert("b2", 10); tree.insert("c", 30);
			// Key 20 holds "a" and "a2", and both go; the two values at 10 must survive whatever
			// rebalancing the removal does.
			Assert.Equal("a", tree.remove(20));
			string[] left = Array.ConvertAll(tree.dump(false).ToArray(), n => (string)((AVLNode)n).data + "@" + ((AVLNode)n).index);
			Array.Sort(left, StringComparer.Ordinal);
			Assert.Equal(new string[] { "b2@10", "b@10", "c@30" }, left);
		}
	}
}
