using System;
using System.Collections;

namespace Wavelet_Tracker {
	/// <summary>
	/// Takes a collection of PlayingPatterns and practices time splicing on them.
	/// That is, it runs them against one another in real time simultaneous to each other, and builds
	/// a continuous schedule of SoundEvents describing a continuous song.
	/// </summary>
	public class PatternTimeSlicer {
		/// <summary>
		/// Runs a collection of PlayingPatterns against one another, and returns a representation of
		/// the simulation in PlayingPatterns used to generate SoundEvents.
		/// </summary>
		public static ArrayList runPatterns(ArrayList patterns, long interval) {
			// Collects TimeSlicedEvents sorted by start time across all patterns.
			ArrayList inputList = new ArrayList();
			
			// First create a single ordered list of internal commands
			for (int i = 0; i < patterns.Count; i++) {
				PlayingPattern pattern = (PlayingPattern) patterns[i];
				Queue tickEvents = pattern.produceTicks(interval);
				while (tickEvents.Count > 0) {
					SoundEvent evt = (SoundEvent) tickEvents.Dequeue();
					if (evt.eventType == EventType.COMMAND_TICK || evt.eventType == EventType.COMMAND_SPECIAL) {
						bool inserted = false;
						// This is an insertion sort. Equal start times go after existing entries,
						// so earlier patterns win ties and each pattern keeps its own order.
						// Setting j to Count ends the scan.
						for (int j = 0; j < inputList.Count; j++) {
							TimeSlicedEvent otherTSE = (TimeSlicedEvent) inputList[j];
							if (evt.startTime < otherTSE.evt.startTime) {
								inputList.Insert(j, new TimeSlicedEvent(pattern, evt));
								j = inputList.Count;
								inserted = true;
							}
						}
						if (!inserted) inputList.Add(new TimeSlicedEvent(pattern, evt));
					} else if (evt.eventType == EventType.GENERATE_AUDIO) {
						// ignore for now
					} else {
						Console.WriteLine("UNHANDLED: " + evt);
					}
				}
			}

			// Second run through the list inserting null command commands for blank spaces
			long lastTime = 0;
			TimeSlicedEvent sliced = null;
			long diff = 0;
			// Gaps are filled with AudioCommands that have no pattern. Commands at offsets 100 and
			// 300 get (0,100) and (100,200) in front of them. After an insert the command shifts
			// to i+1 and is met again with diff 0.
			for (int i = 0; i < inputList.Count; i++) {
				sliced = (TimeSlicedEvent) inputList[i];
				if (sliced.evt.eventType == EventType.COMMAND_TICK || sliced.evt.eventType == EventType.COMMAND_SPECIAL) {
					diff = ((PatternEvent) sliced.evt).intervalOffset - lastTime;
					if (diff > 0) inputList.Insert(i, new TimeSlicedEvent(null, new AudioCommand(lastTime, diff)));
					lastTime += diff;
				}
			}
			// And lastly tack something onto the end if there is room
			if (inputList.Count > 0) {
				sliced = (TimeSlicedEvent) inputList[inputList.Count - 1];
				if (sliced.evt.eventType == EventType.COMMAND_TICK || sliced.evt.eventType == EventType.COMMAND_SPECIAL) {
					diff = interval - ((PatternEvent) sliced.evt).intervalOffset;
					if (diff > 0) inputList.Add(new TimeSlicedEvent(null, new AudioCommand(((PatternEvent) sliced.evt).intervalOffset, diff)));
				}
			} else {
				inputList.Add(new TimeSlicedEvent(null, new AudioCommand(0, interval)));
			}
			
			return inputList;
		}
	}
}
