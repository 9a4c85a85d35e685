/*
 * Plays one pattern's ticks through a TickTimer built from the pattern node, giving each instance
 * a serial number from a shared counter that rises by one per instance. The first interval it
 * produces is shortened by an offset and its tick commands are shifted by that offset, so a
 * pattern can start partway into an interval.
 */
using System.Collections;


namespace Wavelet_Tracker
{
	/// <summary>
	/// Describes all the events occurring in a pattern. Wraps around a TickTimer and
	/// allows Command IDs to be attached to Patterns.
	/// </summary>
	public class PlayingPattern
	{
		TickTimer patternTimer;
		public CompositionNode patternDef;
		public int patternSerial;
        static int nextPattSerial = 1;

        long productionIntervalOffset = 0;
        bool hasPlayedFirstInterval = false;

        public PlayingPattern(CompositionNode node, long tickLength, long absStartTime, long intervalOffset) {
			patternDef = node;
			if (node != null) {
				Tick[] tickTimes = TickGenerator.generatePatternTickTimes(node, tickLength, absStartTime);
				patternTimer = new TickTimer(tickTimes);
				patternTimer.seek(0);
			}
            productionIntervalOffset = intervalOffset;
            hasPlayedFirstInterval = false;

			patternSerial = nextPattSerial++;
		}

		public Queue produceTicks(long interval) {
			if (!hasPlayedFirstInterval) {
				// Example: with interval 1000 and offset 300 the timer produces 700 units, and a
				// tick at offset 0 in that span is reported at offset 300.
				Queue events = patternTimer.produceTicks(interval-productionIntervalOffset);
				Queue alteredQ = new Queue();
				while (events.Count > 0) {
					SoundEvent e = (SoundEvent)events.Dequeue();
					if (e.eventType == EventType.COMMAND_TICK) {
						TickCommand tick = (TickCommand)e;
						tick.intervalOffset += productionIntervalOffset;
					}
					alteredQ.Enqueue(e);
				}
				hasPlayedFirstInterval = true;
				return alteredQ;
			} else return patternTimer.produceTicks(interval);
		}

		public override string ToString() {
			return "Pattern: "+patternDef.getAttribute("Pattern Name")+" Length: "+(patternTimer.tickLength()-1);
		}
	}
}
