using System;
using System.Collections;
using System.IO;
using System.Threading;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	/// <summary>
	/// A playback machine for the tests: a 440 Hz tone of wavelets while its note is on; it logs each note.
	/// </summary>
	public class Beeper : MachinePlaybackBase
	{
		private const long STEP = 5000000L;
		private MachineParameterNote note;
		private bool on = false;
		public ArrayList log = new ArrayList();

		public Beeper(string name) : base("Beeper", "Tests", 1, name) { }

		protected override void endSetupParametersImpl() { note = new MachineParameterNote("Note", 1); parameters = new MachineParameter[] { note }; }
		protected override void endSetupInputOutputImpl() { outputs = new MachineConnection[] { new MachineConnection("Output") }; }
		protected override void endSeekImpl(long seekTime) { on = false; }
		public override string toShortString() { return machineName; }

		protected override void endTickImpl(ArrayList parameterChanges) {
			foreach (MachineParameterChange change in parameterChanges) {
				if (change.parameter != note) continue;
				on = ((NoteEvent) change.newValue).note >= 0;
				lock (log) log.Add(new long[] { playTime, ((NoteEvent) change.newValue).note });
			}
		}

		protected override void endProductionImpl(long interval) {
			if (!on) return;
			for (long t = (playTime + STEP - 1) / STEP * STEP; t < playTime + interval; t += STEP)
				outputs[0].buffer.addEvent(new WaveletEvent(440f, 0.3f, 4.4f, 0f, t));
		}
	}

	public class AudioTests : AppTest
	{
		private const long ROW = 62500000L; // 240 beats a minute, 4 ticks a beat

		private static CompositionNode node(string name, params object[] attributes) {
			CompositionNode n = new CompositionNode(name);
			for (int i = 0; i < attributes.Length; i += 2) n.setAttribute((string) attributes[i], attributes[i + 1]);
			return n;
		}

		/// <summary>
		/// A 16-row arrangement at 240 BPM playing pattern "P" (a note on row 0, off on row 2) on rows 0 and 8
		/// on a master Beeper, which joins the engine as AudioPathReflection joins the machines of the wiring.
		/// </summary>
		private Beeper compose() {
			App.shortcuts.setArrangementLength(16);
			App.shortcuts.getTempoBPDMTrackRoot().addChild(node("Track Command", "Index", 0, "Tempo BPDM", 240));
			CompositionNode track = node("Machine Track", "Track Name", "Track #1", "Machine Name", "Beep");
			track.addChild(node("Track Command", "Index", 0, "Pattern Name", "P"));
			track.addChild(node("Track Command", "Index", 8, "Pattern Name", "P"));
			App.shortcuts.getMachineTrackRoot().addChild(track);
			CompositionNode pattern = node("Pattern", "Pattern Name", "P", "Pattern Length", 4, "Pattern TimeSig", 4, "Pattern Type", "Beeper");
			CompositionNode patternTrack = node("Pattern Track", "GroupNum", 1, "TrackName", "Track #1");
			patternTrack.addChild(node("Command", "Index", 0, "Parameter", "Note", "Value", 48, "Note Finetune", 0));
			patternTrack.addChild(node("Command", "Index", 2, "Parameter", "Note", "Value", -4, "Note Finetune", 0));
			pattern.addChild(patternTrack);
			App.shortcuts.getPatternRoot().addChild(pattern);
			App.compositionChangedRefresh();

			Beeper beeper = new Beeper("Beep");
			beeper.isMaster = true;
			App.audio.reflection.getMachineReflections().Add(beeper);
			MachineWrapper[] order = ProductionHelper.generateWorkOrder(App.audio.reflection);
			foreach (MachineWrapper wrapper in order) wrapper.seek(0, 0, 16);
			lock (App.audio) App.audio.workOrder = order;
			return beeper;
		}

		private static void waitFor(Func<bool> condition) {
			for (int i = 0; i < 500 && !condition(); i++) Thread.Sleep(10);
			Assert.True(condition());
		}

		// the RMS of the left channel between two times in ms
		private static double rms(float[] frames, int fromMs, int toMs) {
			double sum = 0;
			int from = fromMs * 441 / 10, to = toMs * 441 / 10;
			for (int i = from; i < to; i++) sum += frames[2 * i] * frames[2 * i];
			return Math.Sqrt(sum / (to - from));
		}

		[Fact]
		public void playRecordsTheNotesWhereTheArrangementCuesThem()
		{
			compose();
			string dir = Path.Combine(home, "recordings-" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			App.audio.setPreference("Recording Directory", dir);

			App.audio.record();
			App.audio.play();
			waitFor(() => App.audio.state == PlayState.PLAYING);
			waitFor(() => App.window.playTime >= 16 * ROW);
			App.audio.stop();
			App.audio.record();

			Assert.Equal(16 * ROW, App.window.totalTime);
			Assert.Equal(PlayState.RUNNING, App.audio.state);
			string[] files = Directory.GetFiles(dir, "*.wav");
			Assert.Single(files);
			LibsndfileWrapper.SF_INFO info = new LibsndfileWrapper.SF_INFO();
			IntPtr file = LibsndfileWrapper.sf_open(files[0], LibsndfileWrapper.SFM_READ, ref info);
			Assert.Equal(2, info.channels);
			Assert.True(info.frames >= 44100);
			float[] frames = new float[info.frames * 2];
			LibsndfileWrapper.sf_read_float(file, frames, frames.Length);
			LibsndfileWrapper.sf_close(file);
			// rows 0-1 and 8-9 sound, the others are silent
			Assert.True(rms(frames, 20, 110) > 0.05);
			Assert.True(rms(frames, 200, 480) < 0.001);
			Assert.True(rms(frames, 520, 610) > 0.05);
			Assert.True(rms(frames, 700, 1000) < 0.001);
		}

		[Fact]
		public void aPatternAuditionsAtTheArrangementsTempo()
		{
			Beeper beeper = compose();
			App.audio.triggerRealTime(beeper, App.shortcuts.getPatternDef("Beeper", "P"));
			waitFor(() => beeper.log.Count >= 2);
			long[] on = (long[]) beeper.log[0], off = (long[]) beeper.log[1];
			Assert.Equal(new long[] { 48, -4 }, new long[] { on[1], off[1] });
			Assert.Equal(2 * ROW, off[0] - on[0]);
		}

		[Fact]
		public void stopEndsTheSongButTheEngineRuns()
		{
			Beeper beeper = compose();
			App.audio.play();
			waitFor(() => App.audio.state == PlayState.PLAYING);
			App.audio.stop();
			waitFor(() => beeper.playTime > 12 * ROW);
			Assert.Equal(PlayState.RUNNING, App.audio.state);
			// the cue on row 8 never starts
			foreach (long[] entry in beeper.log) Assert.True(entry[0] < 8 * ROW);
		}

		[Fact]
		public void masterTicksFollowTheTempoTracksFromTheStartMarker()
		{
			App.shortcuts.getTempoBPDMTrackRoot().addChild(node("Track Command", "Index", 0, "Tempo BPDM", 240));
			App.shortcuts.getTempoBPDMTrackRoot().addChild(node("Track Command", "Index", 4, "Tempo BPDM", 60));
			App.shortcuts.getTempoTPDBTrackRoot().addChild(node("Track Command", "Index", 5, "Tempo TPDB", 2));
			Tick[] ticks = TickGenerator.generateMasterTickTimes(2, 6);
			Assert.Equal(new int[] { 2, 3, 4, 5, 6 }, Array.ConvertAll(ticks, t => t.index));
			Assert.Equal(new long[] { 0, ROW, 2 * ROW, 6 * ROW, 14 * ROW }, Array.ConvertAll(ticks, t => t.time));
			ticks = TickGenerator.generatePatternTickTimes(node("Pattern", "Pattern Length", 4), ROW, 1000);
			Assert.Equal(new long[] { 1000, 1000 + ROW, 1000 + 2 * ROW, 1000 + 3 * ROW, 1000 + 4 * ROW }, Array.ConvertAll(ticks, t => t.time));
		}
	}
}
