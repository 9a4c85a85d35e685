using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Generates the tick times of the arrangement (from its master tempo tracks) and of patterns.
	/// "Tempo TPDB" holds ticks per beat, "Tempo BPDM" beats per minute; a value holds from its row on.
	/// </summary>
	public static class TickGenerator
	{
		private const int DEFAULT_TPDB = 4;
		private const int DEFAULT_BPDM = 120;

		/// <summary>
		/// One tick per arrangement row from startTick up to endTick, timed from 0, plus a closing tick at endTick.
		/// </summary>
		public static Tick[] generateMasterTickTimes(int startTick, int endTick) {
			// Both arrays cover rows 0 to endTick-1, so startTick must not be negative.
			int[] tpdb = tempoValues(App.shortcuts.getTempoTPDBTrack(), "Tempo TPDB", endTick, DEFAULT_TPDB);
			int[] bpdm = tempoValues(App.shortcuts.getTempoBPDMTrack(), "Tempo BPDM", endTick, DEFAULT_BPDM);
			Tick[] ticks = new Tick[System.Math.Max(endTick - startTick, 0) + 1];
			long time = 0;
			for (int i = 0; i < ticks.Length; i++) {
				int row = startTick + i;
				ticks[i] = new Tick(time, row);
				// A row lasts 60e9 ns / (ticks per beat × beats per minute). With 4 and 120 that
				// gives 125,000,000 ns (125 ms). The closing tick adds no time.
				if (row < endTick) time += 60000000000L / ((long) tpdb[row] * bpdm[row]);
			}
			return ticks;
		}

		/// <summary>
		/// "Pattern Length" ticks of tickLength from absStart, plus a closing tick.
		/// </summary>
		public static Tick[] generatePatternTickTimes(CompositionNode pattern, long tickLength, long absStart) {
			// The extra slot is the closing tick at Pattern Length × tickLength past absStart.
			Tick[] ticks = new Tick[(int) pattern.getAttribute("Pattern Length") + 1];
			for (int i = 0; i < ticks.Length; i++) ticks[i] = new Tick(absStart + i * tickLength, i);
			return ticks;
		}

		// the value of a tempo track at each row below length; rows before the first command take the default
		private static int[] tempoValues(ArrayList commands, string name, int length, int value) {
			int[] values = new int[System.Math.Max(length, 0)];
			foreach (CompositionNode command in commands) {
				int row = (int) command.getAttribute("Index");
				// Commands at or past length are dropped.
				if (row < values.Length) values[row] = (int) command.getAttribute(name);
			}
			for (int row = 0; row < values.Length; row++) {
				// Zero means no command, so a row with 0 or less keeps the value from the rows
				// above.
				if (values[row] > 0) value = values[row];
				values[row] = value;
			}
			return values;
		}
	}
}
