/*
 * Base for timed sound events: a start and end time, printed in nanoseconds, plus a type tag that
 * consumers check before casting to a subclass.
 */
namespace Wavelet_Tracker
{
    public abstract class SoundEvent
    {
        public long startTime;
        public long endTime;
        public EventType eventType;

        public SoundEvent(long start, long end, EventType type)
        {
            this.startTime = start;
            this.endTime = end;
            this.eventType=type;
        }

        public override string ToString()
        {
            return "Event: "+startTime+"ns -> "+endTime+"ns";
        }
    }
}
