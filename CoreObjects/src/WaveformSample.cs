/*
 * Holds one cycle of an oscillator waveform as 1024 floats, plays it back as looping PCM events,
 * and saves it into a sample node as a string of letters. newSample fills in a single sine cycle,
 * and readDataFromNode reverses the encoding written by writeDataToNodeImpl.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Holds a waveform sample
	/// </summary>
	public class WaveformSample : Sample
	{
        public const int waveformSize = 1024;
        public const int sampleRate = 1024;

        public float[] sampleData = new float[waveformSize];

		public WaveformSample() {
			sampleName = "[EMPTY]";
			sampleType = "Waveform";
			sampleDesc = "Oscillator Waveform";
		}

		public override Sample newInstance() {
			return new WaveformSample();
		}

		public override Sample newInstance(CompositionNode sampleDef) {
			WaveformSample wvSample = new WaveformSample();
			wvSample.readInfo(sampleDef);
			return wvSample;
		}

		public override unsafe List<SoundEvent> getSampleEvents(long startTime, long endTime) {
            // create an empty event
            List<SoundEvent> res = new List<SoundEvent>();
            PCMEvent soundTrack = new PCMEvent(startTime, endTime, 1, sampleRate);
            // The start time is scaled by 1024 and divided by 1,000,000,000 to get a sample index;
            // for example 2,000,000,000 gives 2048, which wraps to index 0 of the table.
            startTime = (int)((startTime * sampleRate) / 1000000000L);
            for (int i = 0; i < soundTrack.bufferLength; i++)
            {

                // do mapping for frequency
                soundTrack.data[0][i] = sampleData[startTime % waveformSize];

                startTime++;
            }

            res.Add(soundTrack);
            return res;
		}

		protected override void writeDataToNodeImpl() {
			StringBuilder data = new StringBuilder();
			for (int i=0; i<waveformSize; i++) {
				byte[] sampleBytes = BitConverter.GetBytes(sampleData[i]);
				for (int j=0; j<4; j++) {
					// string must be a list of AAs to PPs (counting in a hex-like fashion)
					byte t = sampleBytes[j];
					// Each byte is split into its high and low four bits, each written as a letter
					// from A to P: byte 63 becomes D then P, so every float takes eight letters.
					byte most = (byte)(t / 16);
					byte least = (byte)(t % 16);
					data.Append((char)(most+65));
					data.Append((char)(least+65));
				}
			}
			sampleNode.setAttribute("Data", data.ToString());
		}

		protected override void readDataFromNode() {
			string dataAsString = (string)sampleNode.getAttribute("Data");
			char[] dataAsStringArray = dataAsString.ToCharArray();
			sampleData = new float[waveformSize];
			// A string too short for 1024 values throws; the message is shown and the entries not
			// yet read stay 0.
			try {
				int counter = 0;
				byte[] buf = new byte[4];
				for (int i=0; i<waveformSize; i++) {
					for (int j=0; j<8; j += 2) {
						// convert each set of two characters back into hex junk
						char most,least;
						most = dataAsStringArray[counter+j];
						least = dataAsStringArray[counter+j+1];
						int mostN = most-65;
						int leastN = least-65;
						buf[j/2] = (byte)((mostN*16)+leastN);
					}
					sampleData[i] = BitConverter.ToSingle(buf, 0);
					counter += 8;
				}
			} catch (Exception e) {
				App.window.showMessage("major bummer: "+e.ToString(), "waveform sample load");
			}
		}

		public override bool canParseFile(string fileName) {
			return false;
		}

		public override void loadFile(string fileName) {
			// not yet
		}

		public override void newSample(object[] args) {
			sampleName = "New";
			for (int i=0; i<waveformSize; i++) {
                // i/512 times pi runs from 0 to nearly two pi, one full sine cycle: 1 at index
                // 256, 0 at 512 and -1 at 768.
                sampleData[i] = (float)Math.Sin((i / 512d) * Math.PI);
			}
		}
	}
}
