/*
 * Moves audio along a connection: each production step takes the events due from the wire's output
 * buffer and adds them to its input buffer, unless the source machine is muted. The wire keeps no
 * parameters or state of its own, so its seek, tick and setup hooks do nothing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Basic wire machine - copies elements from output buffer to input buffer
	/// </summary>
	public class WireMachine : MachineParameterisedBase
    {
        const string type = "Default Wire";
        const string author = "Internal";
        const int version = 2;

        public WireMachine(string name) : base(type, author, version, name) {
            isWire = true;
        }

        protected override void endProductionImpl(long interval)
        {
            // A wire with no inputs has nowhere to deliver events, so it skips the step.
            if (inputs.Length == 0) return;

            List<SoundEvent> events;
            if (!fromMachine.isMuted)
            {
                events = outputs[0].buffer.getForProcessing(playTime, interval, false);
                inputs[0].buffer.addAllEvents(events);
            }
            else
            {
                // For a muted source the events are still taken from the buffer, and PCM events
                // are disposed instead of being passed on.
                events = outputs[0].buffer.getForProcessing(playTime, interval, true);
                foreach (SoundEvent e in events)
                {
                    if (e.eventType == EventType.AUDIO_PCM) ((PCMEvent)e).Dispose();
                }
            }
        }

        protected override void endSeekImpl(long seekTime)
        {
        }

        protected override void endSetupParametersImpl()
        {
        }

        protected override void endTickImpl(ArrayList parameterChanges)
        {
        }

        protected override void endSetupInputOutputImpl()
        {
        }

        public override string toShortString()
        {
            if (fromMachine == null) return "Uninitialised wire";
            return "Wire between "+fromMachine.machineName+" and "+toMachine.machineName;
        }
    }
}
