using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Provides a timer which can be responded to by TickRequest objects.
	/// </summary>
	public class TickTimer
	{
		long nextUnproducedRealTime;
		Tick[] tickTimes;
		int lastProducedTickIndex = -1;

		public TickTimer(Tick[] timeArray) {
			lastProducedTickIndex = -1;
			tickTimes = timeArray;
			// timeArray must hold at least one tick.
			nextUnproducedRealTime = timeArray[0].time;
		}

		/// <summary>
		/// Splits the next interval into commands in time order. It emits a TickCommand at each
		/// tick reached, AudioCommands for spans between ticks, and an EndCommand once the closing
		/// tick is passed. Each command carries its offset from the interval's start. Example: with
		/// ticks at 0 and 100, produceTicks(150) gives TickCommand at 0, AudioCommand(0, 100), and
		/// EndCommand at 100 with offset 100.
		/// </summary>
		public Queue produceTicks(long interval) {
			Queue events = new Queue();
			long nextTime = nextUnproducedRealTime + interval;
			produceTicksRecursive(nextUnproducedRealTime, nextTime, events);
			nextUnproducedRealTime = nextTime;
			return events;
		}

		private void produceTicksRecursive(long startTime, long endTime, Queue requests) {
			// Once the index reaches the last entry, every call yields only an EndCommand.
			if (lastProducedTickIndex == tickTimes.Length-1) {
				// no more ticks... emit an end command
				requests.Enqueue(new EndCommand(startTime, (startTime - nextUnproducedRealTime)));
				return;
			}
			long nextProducibleTickTime = tickTimes[lastProducedTickIndex+1].time;
			// if we're on a tick....
			if (startTime == nextProducibleTickTime) {
				lastProducedTickIndex++;
				long length = 0L;
				// The closing tick has no successor, so it advances the index without a
				// TickCommand.
				if (lastProducedTickIndex < tickTimes.Length-1) {
					length = tickTimes[lastProducedTickIndex+1].time - tickTimes[lastProducedTickIndex].time;
					requests.Enqueue(new TickCommand(tickTimes[lastProducedTickIndex].index, 4, length, startTime, (startTime - nextUnproducedRealTime)));
				}
				// recurse to the end of the interval
				produceTicksRecursive(startTime, endTime, requests);
			} else {
				// does the interval reach past the next tick?
				if (endTime > nextProducibleTickTime) {
					// first the segment before the tick
					produceTicksRecursive(startTime, nextProducibleTickTime, requests);
					// then the ones onwards
					produceTicksRecursive(nextProducibleTickTime, endTime, requests);
					} else {
					// create an audio command for the length of the interval.
					requests.Enqueue(new AudioCommand(startTime, endTime - startTime));
				}
			}
		}

		public void seek(int tickIndex) {
			if (tickTimes.Length == 0) return;
			// An index out of range restarts from the first tick.
			if (tickIndex >= tickTimes.Length) seek(0);
			else if (tickIndex < 0) seek(0);
			else {
				// One before the target, so the next produceTicks emits the tick at tickIndex
				// itself.
				lastProducedTickIndex = tickIndex-1;
				nextUnproducedRealTime = tickTimes[tickIndex].time;
			}
		}

        // debug method
		public long getNextUnproducedRealTime() {
			return nextUnproducedRealTime;
		}

        // gets the number of ticks in this timer
		public int tickLength() {
			return tickTimes.Length;
		}

        // gets the time span between the first and last tick of this timer
        public long timeLength() {
            // Needs at least one tick. With one tick it returns 0.
            return tickTimes[tickTimes.Length-1].time - tickTimes[0].time;
        }

		internal int getNextUnproducedTick() {
			return lastProducedTickIndex+1;
		}
	}
}
