/*
 * Renders one note as PCM by reading a waveform at a pitch-scaled rate and shaping it with an
 * envelope and a volume. Each call to getEvents renders the next interval starting at playPos, so
 * calls must come in order and the oscillator keeps its place between them. A missing waveform or
 * envelope is replaced by a freshly made default sample.
 */
using System.Collections.Generic;

namespace Wavelet_Tracker
{
    /// <summary>
    /// Generates PCM data with the specified waveform and amplitude envelope
    /// </summary>
    public class PCMOscillator
    {

        public float pitch;
        public float amp;
        public long start;
        public string trackName;
        public long playPos;

        public EnvelopeSample envelope;
        public WaveformSample waveform;

        public PCMOscillator(float note, float vol, WaveformSample waveformS, EnvelopeSample envelopeS, long startTime, string trackNameS)
        {
            pitch = note;
            amp = vol;
            start = startTime;
            playPos = 0;
            if (envelopeS == null)
            {
                envelopeS = new EnvelopeSample();
                envelopeS.newSample(null);
            }

            if (waveformS == null)
            {
                waveformS = new WaveformSample();
                waveformS.newSample(null);
            }

            envelope = envelopeS;
            waveform = waveformS;

            trackName = trackNameS;
        }

        public unsafe List<SoundEvent> getEvents(long interval)
        {
            // Once playPos passes the envelope's length the note is over and null is returned
            // instead of a list.
            if (playPos > envelope.sampleTime) return null;
            List<SoundEvent> waveBufList = new List<SoundEvent>();
            // start/end in real seconds
            long reallyStart = playPos;
            long reallyEnd = playPos + interval;

            // start/end in sample time
            long waveStart = (long)(reallyStart * pitch);
            // The waveform is read at pitch times the elapsed time: with pitch 2, an interval from
            // 100 to 200 reads waveform time 200 to 400.
            long waveEnd = (long)(reallyEnd * pitch);

            List<SoundEvent> waveChunk = waveform.getSampleEvents(waveStart, waveEnd);
            foreach (SoundEvent e in waveChunk)
                waveBufList.Add(e);

            List<SoundEvent> ampChunk = envelope.getSampleEvents(reallyStart, reallyEnd);

                // Only the first event of each list is used.
                PCMEvent wave = (PCMEvent)waveBufList[0];
                PCMEvent amps = (PCMEvent)ampChunk[0];

                float*[] waveBuf = wave.data;
                float*[] ampBuf = amps.data;

                // multiply each sample event in waveBuf by the amp coefficient from ampBuf
                // that is closest to it
                double sampleRatio = (double)wave.bufferLength / (double)amps.bufferLength;
                // Each wave sample takes the envelope sample at the truncated index: with 512 wave
                // and 128 envelope samples the ratio is 4, so sample 7 uses envelope sample 1.
                for (int j = 0; j < wave.bufferLength; j++)
                {
                    *(waveBuf[0] + j) *= ampBuf[0][(int)(j / sampleRatio)] * amp;
                }

                // Event times become absolute by adding the note's start to the positions before
                // and after this interval.
                wave.startTime = start + playPos;
                wave.endTime = start + reallyEnd;

            playPos = reallyEnd;
            return waveBufList;
        }
    }
}
