/*
 * Drives one machine through playback. On each produce call it advances a tick timer over the
 * requested interval, turns pattern cues at those ticks into playing patterns, slices the patterns
 * into audio spans and tick commands, and feeds these to the machine in order. Pattern commands
 * become parameter changes by looking up the named parameter on the machine. Patterns and
 * parameter changes sent from other threads are queued under locks and folded in on the next
 * produce. seek must be called before produce, since it creates the playing-pattern list and the
 * timer.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Wavelet_Tracker
{
    public class MachineWrapper
    {
        public MachineParameterisedBase machine;
        /// <summary>
        /// Stays null until seek, and while it is null produce adds no cued patterns.
        /// </summary>
        public TickTimer compositionTimer = null;
        /// <summary>
        /// Extra time produced once, before the first interval after construction or after each
        /// seek.
        /// </summary>
        public long timeOffset;
        public ArrayList playingPatterns;
        /// <summary>
        /// Set by construction and by each seek, and cleared on the first produce, so the offset
        /// prefill runs once per seek.
        /// </summary>
        private bool fillingBuffer;
        private ArrayList asynchParamChanges = new ArrayList();//Contains MPCs
        private ArrayList asynchPlayingPatterns = new ArrayList();//Contains PPs
        /// <summary>
        /// Holds the latest tick length, which times patterns started in real time; this default
        /// lasts until seek or a tick command replaces it.
        /// </summary>
        private long lastTickLength = 1000000000L;

        /// <summary>
        /// One shared dummy parameter carries every EndCommand to the machine, since an end is not
        /// tied to a real parameter.
        /// </summary>
        private static MachineParameter endParam = new MachineParameterDummy("$End$",ParameterType.Unknown);

        public MachineWrapper(MachineParameterisedBase machine, long timeOffset)
        {
            this.machine = machine;
            this.timeOffset = timeOffset;
            this.fillingBuffer = true;
        }

        // machine is about to receive ticks from a composition tick timer, so the pattern list is resetted            
        public void seek(int startTick, int seekTick, int endTick)
        {
            playingPatterns = new ArrayList();
            this.fillingBuffer = true;

            // Master ticks cover the whole startTick to endTick range, and the timer is then moved
            // to seekTick, so playback can start mid-range.
            Tick[] ticks = TickGenerator.generateMasterTickTimes(startTick, endTick);
            compositionTimer = new TickTimer(ticks);
            compositionTimer.seek(seekTick);
            // Estimates the tick length from the first two ticks; with fewer than two ticks, the
            // previous value stays.
            if (ticks.Length > 1) lastTickLength = ticks[1].time - ticks[0].time;
            // The machine is seeked to the real time of the timer's next unproduced tick, which
            // keeps machine time aligned with the composition.
            machine.seek(compositionTimer.getNextUnproducedRealTime());
        }

        public void produce(long interval)
        {
            if (fillingBuffer)
            {
                // The flag is cleared before recursing, so the nested produce skips this block and
                // does not loop.
                fillingBuffer = false;
                //For some reason when starting to play, the machine seems to skip the first interval length.
                //So to counteract this problem, we always add an extra buffer at the start,
                //and hide the audio stutter.
                if (timeOffset > 0) produce(timeOffset);
            }

            if (compositionTimer != null)
            {
                //Get any ticks that are in this interval of the composition.
                Queue queue = compositionTimer.produceTicks(interval);
                // The queue is local, so any ticks still in it when the state leaves PLAYING or
                // BUFFERED are dropped, along with their cues.
                while (queue.Count > 0 && (App.audio.state == PlayState.PLAYING || App.audio.state == PlayState.BUFFERED))
                {
                    SoundEvent evt = (SoundEvent)queue.Dequeue();
                    if (evt.eventType == EventType.COMMAND_TICK)
                    {
                        TickCommand tickCommand = (TickCommand)evt;
                        lastTickLength = tickCommand.tickLength;
                        //Add additional playing patterns from cues
                        ArrayList cuedPatterns = getPatterns(tickCommand.tickIndex, tickCommand.tickLength, tickCommand.startTime,tickCommand.intervalOffset);
                        while (cuedPatterns.Count > 0)
                        {
                            PlayingPattern pattern = (PlayingPattern)cuedPatterns[0];
                            cuedPatterns.RemoveAt(0);
                            playingPatterns.Add(pattern);
                        }
                    }
                }
            }

            //Convert asynchPlayingPatterns
            lock (asynchPlayingPatterns)
            {
                while (asynchPlayingPatterns.Count > 0)
                {
                    CompositionNode patt = (CompositionNode)asynchPlayingPatterns[0];
                    asynchPlayingPatterns.RemoveAt(0);
                    // A real-time pattern starts at the machine's current play time, with the last
                    // known tick length and a zero offset.
                    playingPatterns.Add(new PlayingPattern(patt, lastTickLength, machine.playTime,0));
                }
            }

            ArrayList slicedPatterns;
            if (playingPatterns.Count > 0) slicedPatterns = PatternTimeSlicer.runPatterns(playingPatterns, interval);
            else
            {
                // With no patterns playing, a synthetic tick and one audio command spanning the
                // whole interval are used, so the machine still gets a tick and advances by
                // exactly interval.
                slicedPatterns = new ArrayList();
                slicedPatterns.Add(new TimeSlicedEvent(null, new TickCommand(0,4,100000,0,0)));
                slicedPatterns.Add(new TimeSlicedEvent(null, new AudioCommand(0, interval)));
            }

            //Call machine processing
            long oldPlayTime = machine.playTime;
            for (int it = 0; it < slicedPatterns.Count; it++ )
            {
                TimeSlicedEvent timeSliceEvent = (TimeSlicedEvent)slicedPatterns[it];
                SoundEvent evt = timeSliceEvent.evt;
                if (evt.eventType == EventType.GENERATE_AUDIO)
                {
                    // Each audio slice advances the machine by its own span, and the spans in one
                    // call are expected to add up to interval.
                    long eventInterval = evt.endTime-evt.startTime;
                    machine.produce(eventInterval);
                }
                else if (evt.eventType == EventType.COMMAND_TICK || evt.eventType == EventType.COMMAND_SPECIAL)
                {
                    ArrayList paramChanges = new ArrayList();
                    if(timeSliceEvent.pp != null)//It should create 1 instance of MPC for each declared track
                    {
                        PlayingPattern active = timeSliceEvent.pp;
                        //If ending, we notch off the pattern, do not get any more commands, and schedule the end command with the machine
                        if (evt is EndCommand)
                        {
                            // The end goes to the machine as a change on the dummy end parameter,
                            // and the pattern is removed so it yields no slices on later calls.
                            paramChanges.Add(new MachineParameterChange(endParam, evt, "", active));  
                            playingPatterns.Remove(active);
                        }
                        else
                        {
                            TickCommand tickEvent = (TickCommand)evt;
                            int tickIndex = tickEvent.tickIndex;
                            //We intercept only Command Lines for now:
                            ArrayList commands = App.shortcuts.getPatternCommandsForPlayback(active.patternDef, tickIndex);
                            //Directly apply each command line as a parameter change event:
                            for (int j = 0; j < commands.Count; j++)
                            {
                                CompositionNode command = (CompositionNode)commands[j];
                                // A command without a Track attribute is assigned to "Track #1".
                                string trackName = "Track #" + 1; //Default track name
                                if (command.getAttribute("Track") != null) trackName = (string)command.getAttribute("Track");
                                MachineParameter param = machine.findParameter((string)command.getAttribute("Parameter"));
                                //Check parameter names match
                                if (param != null)
                                {
                                    paramChanges.Add(param.interpretCommand(command, trackName, active));
                                }
                                else
                                {
                                    Logger.write("Could not find parameter: " + command.getAttribute("Parameter"), "Wrapper");
                                }
                            }
                        }
                    }
                    try
                    {
                        // tick runs for every tick or special slice, even when the list of changes
                        // is empty.
                        machine.tick(paramChanges);
                    }
                    catch (Exception e)
                    {
                        // An exception from the machine is shown in a window message, and the loop
                        // carries on.
                        App.window.showMessage("An error occurred passing parameters to a machine..." + e.ToString(), "Oopsie");
                    }
                }
            }

            ArrayList pchs = new ArrayList();

            //Apply Async MachineParameterChanges
            lock (asynchParamChanges)
            {
                // Changes are copied out and the shared list is cleared inside the lock, so the
                // machine processes them outside it and senders are not held up.
                if (asynchParamChanges.Count > 0)
                {
                    pchs.AddRange(asynchParamChanges);
                    asynchParamChanges.Clear();
                }
            }
            //Call machine processing for gui params
            try
            {
                // GUI changes are applied after all slices, so within this interval they take
                // effect at its end.
                machine.tick(pchs);
            }
            catch (Exception e)
            {
                App.window.showMessage("An error occurred passing parameters to a machine..." + e.ToString(), "Oopsie");
            }

            // Compares the machine's elapsed time with the requested interval; a mismatch is only
            // logged, not corrected.
            if (machine.playTime - oldPlayTime != interval)//Something is very wrong here... most likely time slice queues are broken!
            {
                Console.WriteLine("BUSTED AS!!!    " + machine.machineName + ":   elapsed " + (machine.playTime - oldPlayTime) + ",   requested " + interval);
                Logger.writeError("BUSTED AS!!!    " + machine.machineName + ":   elapsed " + (machine.playTime - oldPlayTime) + ",   requested " + interval+",   time slice "+slicedPatterns.Count, "Wrapper");
            }
        }

        //Returns the playing patterns for all pattern cues at this tick
        private ArrayList getPatterns(int tickIndex, long tickLength, long tickTime,long intervalOffset)
        {
            
            ArrayList patterns = new ArrayList();

            // Each cue's pattern definition is looked up by the machine's type and the cue's
            // "Pattern Name" attribute.
            ArrayList cues = getPatternCues(tickIndex);
            for (int c = 0; c < cues.Count; c++)
            {
                CompositionNode cue = (CompositionNode)cues[c];
                //Get the PatternDef of the cued pattern
                CompositionNode pattDef = App.shortcuts.getPatternDef(machine.machineType,(string)cue.getAttribute("Pattern Name"));
                PlayingPattern patt = new PlayingPattern(pattDef, tickLength, tickTime,intervalOffset);
                patterns.Add(patt);
            }

            return patterns;
        }

        private ArrayList getPatternCues(int tickIndex)
        {
            ArrayList validCues = new ArrayList();

            // Cues are fetched by machine name, while pattern definitions are fetched by machine
            // type.
            ArrayList cues = App.shortcuts.getMachinePatternCues(machine.machineName);
            for (int c = 0; c < cues.Count; c++)
            {
                CompositionNode cue = (CompositionNode)cues[c];
                // The comparison uses object.Equals on the boxed attribute, so a cue matches only
                // when its Index is stored as an int equal to tickIndex.
                if (cue.getAttribute("Index").Equals(tickIndex))
                {
                    validCues.Add(cue);
                }
            }

            return validCues;
        }

        public void triggerRealTime(MachineParameterChange evt)
        {
            lock (asynchParamChanges)
            {
                // Called from other threads; this lock pairs with the one in produce, and the
                // change is applied on the next produce call.
                asynchParamChanges.Add(evt);
            }
        }


        public void triggerRealTime(CompositionNode pattern)
        {
            lock (asynchPlayingPatterns)
            {
                // The pattern is turned into a PlayingPattern on the next produce, starting at the
                // machine's play time at that moment.
                asynchPlayingPatterns.Add(pattern);
            }
        }
    }
}
