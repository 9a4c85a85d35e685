/*
 * Abstract base for machines with parameters and jacks. Its constructor runs the two setup hooks,
 * so the arrays exist before any other call. seek resets the play time and empties every jack
 * buffer. produce asks the subclass for one interval of events, drains cleanOwnBuffers, then
 * advances playTime. tick applies parameter changes before the subclass reacts to them.
 */
using System.Collections;

namespace Wavelet_Tracker
{
    /// <summary>
    /// A machine with parameters, inputs and outputs that produces sound events over time.
    /// Subclasses declare their parameters and connections in the two setup hooks.
    /// </summary>
    public abstract class MachineParameterisedBase : MachineBase
    {
        public MachineParameter[] parameters = new MachineParameter[0];
        public MachineConnection[] inputs = new MachineConnection[0];
        public MachineConnection[] outputs = new MachineConnection[0];
        public long playTime = 0;
        public bool isWire = false;
        public bool isMaster = false;
        public MachinePlaybackBase fromMachine;
        public MachinePlaybackBase toMachine;
        /// <summary>Buffers emptied of produced events after each production (set by the work order).</summary>
        public ArrayList cleanOwnBuffers = new ArrayList();

        public MachineParameterisedBase(string type, string author, int version, string name)
            : base(type, author, version, name)
        {
            // These hooks run inside the base constructor, so a subclass sees its own field
            // initialisers here but not anything set in its constructor body.
            endSetupParametersImpl();
            endSetupInputOutputImpl();
        }

        public void seek(long seekTime)
        {
            playTime = seekTime;
            foreach (MachineConnection c in inputs) c.buffer.clear();
            foreach (MachineConnection c in outputs) c.buffer.clear();
            endSeekImpl(seekTime);
        }

        public void produce(long interval)
        {
            endProductionImpl(interval);
            // Each buffer gives up the events from playTime through playTime plus interval, which
            // were just produced.
            foreach (MachineConnection c in cleanOwnBuffers) c.buffer.getForProcessing(playTime, interval, true);
            // For example, a playTime of 0 and an interval of 10 leave playTime at 10 for the next
            // call.
            playTime += interval;
        }

        public void tick(ArrayList parameterChanges)
        {
            // Changes are applied first, so endTickImpl sees the new values.
            foreach (MachineParameterChange mpc in parameterChanges) mpc.parameter.doParameterChange(mpc);
            endTickImpl(parameterChanges);
        }

        public MachineParameter findParameter(string name)
        {
            foreach (MachineParameter p in parameters)
            {
                // Null entries are skipped, and the first name match wins.
                if (p != null && p.parameterName.Equals(name)) return p;
            }
            return null;
        }

        protected abstract void endProductionImpl(long interval);
        protected abstract void endSeekImpl(long seekTime);
        protected abstract void endSetupParametersImpl();
        protected abstract void endTickImpl(ArrayList parameterChanges);
        protected abstract void endSetupInputOutputImpl();
    }
}
