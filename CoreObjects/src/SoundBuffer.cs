/*
 * Holds an unordered list of sound events and hands out those due for processing or overlapping a
 * render window, optionally removing them. Whole lists can also be moved between buffers without
 * copying each event.
 */
using System.Collections.Generic;

namespace Wavelet_Tracker
{
    public class SoundBuffer
    {
        private List<SoundEvent> events;

        public SoundBuffer()
        {
            this.events = new List<SoundEvent>();
        }

        public void addEvent(SoundEvent sEvent)
        {
            events.Add(sEvent);
        }

        public void addAllEvents(List<SoundEvent> list)
        {
            events.AddRange(list);
        }

        public void addAllEvents(SoundBuffer source, bool remove)
        {
            // With remove true, the source's list is taken and the source gets an empty one, so
            // the events move; with false, the same events stay in both buffers.
            addAllEvents(source.getAllInternal(remove));
        }

        private List<SoundEvent> getAllInternal(bool remove)
        {
            if (remove)
            {
                List<SoundEvent> ret = events;
                events = new List<SoundEvent>();
                return ret;
            }
            else
            {
                return events;
            }
        }

        public List<SoundEvent> getForProcessing(long startTime, long interval, bool remove)
        {
            List<SoundEvent> ret = new List<SoundEvent>();
            // Returns every event starting before startTime + interval, whatever its end time:
            // with 1000 and 500, that means events starting before 1500. With remove, each
            // returned event is taken out and the index is stepped back so the next element is not
            // skipped.
            startTime += interval;

            int eventslength = events.Count;
            for (int i = 0; i < eventslength; i++)
            {
                SoundEvent evt = events[i];

                if (evt.startTime < startTime)
                {
                    ret.Add(evt);

                    if (remove)
                    {
                        //Wipe it out from here.
                        events.RemoveAt(i);
                        eventslength--;
                        i--;
                    }
                }
            }
            return ret;
        }

        public List<SoundEvent> getForRendering(long startTime, long endTime, bool disposePCM)
        {
            List<SoundEvent> ret = new List<SoundEvent>();

            int eventslength = events.Count;
            for (int i = 0; i < eventslength; i++)
            {
                SoundEvent evt = events[i];

                // Wavelet events compute their endpoints first, so endTime is set before the tests
                // below.
                if (evt.eventType == EventType.AUDIO_WAVELETS)
                {
                    ((WaveletEvent)evt).calcEndpoints();
                }
                // Events ending before startTime are dropped, and PCM ones are disposed when
                // asked. Of the rest, those starting before endTime are returned and later ones
                // stay for the next call; an event ending exactly at startTime is still returned.
                if (evt.endTime < startTime)
                {
                    events.RemoveAt(i);
                    if (disposePCM && evt.eventType == EventType.AUDIO_PCM) ((PCMEvent)evt).Dispose();
                    i--;
                    eventslength--;
                }
                else
                {
                    if (evt.startTime < endTime)
                    {
                        ret.Add(evt);
                    }
                    else
                    {
                        // Must keep for next time...
                    }
                }
            }
            return ret;
        }

        public void clear()
        {
            events.Clear();
        }

        public int size()
        {
            return events.Count;
        }
    }
}
