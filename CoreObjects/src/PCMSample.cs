/*
 * Holds sound as floats indexed by channel and frame. loadFile reads an interleaved file through
 * libsndfile and splits it into channels. getSampleEvents copies a time window into one PCMEvent.
 * The data is saved in the composition node as text, two letters per byte, and read back the same
 * way.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Holds a sound file's PCM data, read through libsndfile
	/// </summary>
	public class PCMSample : Sample
	{
		public float[,] sampleData = new float[1, 0];
		public int sampleLength, numChannels = 1, sampleRate = 44100;

		public PCMSample() {
			sampleName = "[EMPTY]";
			sampleType = "PCM (libsndfile)";
			sampleDesc = "PCM Sample";
		}

		public override Sample newInstance() {
			return new PCMSample();
		}

		public override Sample newInstance(CompositionNode sampleDef) {
			PCMSample pcmSample = new PCMSample();
			pcmSample.readInfo(sampleDef);
			return pcmSample;
		}

		public override unsafe List<SoundEvent> getSampleEvents(long startTime, long endTime) {
			List<SoundEvent> res = new List<SoundEvent>();
			PCMEvent soundTrack = new PCMEvent(startTime, endTime, numChannels, sampleRate);
			// Nanoseconds to frames; multiplying before dividing keeps precision, so 500,000,000
			// at 44100 gives frame 22050.
			long frame = (startTime * sampleRate) / 1000000000L;
			for (int i = 0; i < soundTrack.bufferLength; i++) {
				for (int c = 0; c < numChannels; c++) {
					// Frames before the start or past the end are filled with 0, giving silence.
					soundTrack.data[c][i] = (frame >= 0 && frame < sampleLength) ? sampleData[c, frame] : 0;
				}
				frame++;
			}
			res.Add(soundTrack);
			return res;
		}

		protected override void writeDataToNodeImpl() {
			StringBuilder data = new StringBuilder(numChannels * sampleLength * 8);
			for (int c = 0; c < numChannels; c++) {
				for (int i = 0; i < sampleLength; i++) {
					// the same AA..PP encoding as WaveformSample
					foreach (byte t in BitConverter.GetBytes(sampleData[c, i])) {
						// Each byte becomes two letters from A to P; 0x3F gives "DP". Four bytes
						// per float means eight letters per value, matching the capacity.
						data.Append((char)((t / 16) + 65));
						data.Append((char)((t % 16) + 65));
					}
				}
			}
			sampleNode.setAttribute("Channels", numChannels);
			sampleNode.setAttribute("Sample Rate", sampleRate);
			sampleNode.setAttribute("Length", sampleLength);
			sampleNode.setAttribute("Data", data.ToString());
		}

		protected override void readDataFromNode() {
			numChannels = (int)sampleNode.getAttribute("Channels");
			sampleRate = (int)sampleNode.getAttribute("Sample Rate");
			sampleLength = (int)sampleNode.getAttribute("Length");
			string data = (string)sampleNode.getAttribute("Data");
			sampleData = new float[numChannels, sampleLength];
			byte[] buf = new byte[4];
			int counter = 0;
			for (int c = 0; c < numChannels; c++) {
				for (int i = 0; i < sampleLength; i++) {
					for (int j = 0; j < 4; j++) {
						// This reverses the encoding, reading two letters per byte in the same
						// channel-major order used when writing.
						buf[j] = (byte)(((data[counter] - 65) * 16) + (data[counter + 1] - 65));
						counter += 2;
					}
					// BitConverter uses the machine's byte order, both here and when writing.
					sampleData[c, i] = BitConverter.ToSingle(buf, 0);
				}
			}
		}

		public override bool canParseFile(string fileName) {
			LibsndfileWrapper.SF_INFO info = new LibsndfileWrapper.SF_INFO();
			IntPtr file = LibsndfileWrapper.sf_open(fileName, LibsndfileWrapper.SFM_READ, ref info);
			// A null handle means libsndfile cannot read the file; this only probes and closes it.
			if (file == IntPtr.Zero) return false;
			LibsndfileWrapper.sf_close(file);
			return true;
		}

		public override void loadFile(string fileName) {
			LibsndfileWrapper.SF_INFO info = new LibsndfileWrapper.SF_INFO();
			IntPtr file = LibsndfileWrapper.sf_open(fileName, LibsndfileWrapper.SFM_READ, ref info);
			float[] interleaved = new float[info.frames * info.channels];
			// The count is in samples, so 1000 stereo frames read 2000 floats, and dividing by 2
			// gives 1000 frames.
			long frames = LibsndfileWrapper.sf_read_float(file, interleaved, interleaved.Length) / info.channels;
			LibsndfileWrapper.sf_close(file);

			numChannels = info.channels;
			sampleRate = info.samplerate;
			sampleLength = (int)frames;
			sampleData = new float[numChannels, sampleLength];
			for (int i = 0; i < sampleLength; i++) {
				for (int c = 0; c < numChannels; c++) {
					// Frame i of channel c sits at i times numChannels plus c.
					sampleData[c, i] = interleaved[i * numChannels + c];
				}
			}
			sampleName = Path.GetFileName(fileName);
			// For example, 88200 frames at 44100 give 2,000,000,000 nanoseconds.
			sampleTime = (sampleLength * 1000000000L) / sampleRate;
		}

		/// <summary>
		/// A new PCM sample is a second of silence.
		/// </summary>
		public override void newSample(object[] args) {
			sampleName = "New";
			// One second of frames at the current rate, with the current channel count.
			sampleLength = sampleRate;
			sampleData = new float[numChannels, sampleLength];
			sampleTime = 1000000000L;
		}
	}
}
