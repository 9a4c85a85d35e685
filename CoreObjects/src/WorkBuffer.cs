using System;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Working area for machines
	/// </summary>
	public class WorkBuffer
    {
		public SoundBuffer events = null;
		public float[,] buffer;
		public int bufferLength;

		public long timeStamp;
		public int tickStamp;
		public int[] buffStamp;
		public float volStamp;

		public WorkBuffer(int bufferLength) {
			this.bufferLength= bufferLength;
			// Eight channels per position. calcVolStamp takes even rows as left and odd rows as
			// right.
			buffer = new float[8,bufferLength];
		}

		public void clearData() {
			for (int i=0; i<bufferLength; i++) {
				buffer[0,i] = 0f;
				buffer[1,i] = 0f;
				buffer[2,i] = 0f;
				buffer[3,i] = 0f;
				buffer[4,i] = 0f;
				buffer[5,i] = 0f;
				buffer[6,i] = 0f;
				buffer[7,i] = 0f;
			}
		}

		public void clear() {
			clearData();
			// Unlike clearData, this also resets timeStamp to -1.
			timeStamp = -1;
		}

		internal void calcVolStamp() {
            float volStampL = 0f;
			float volStampR = 0f;
			for (int i=0; i<bufferLength; i++) {
				float left = buffer[0,i];
				float right = buffer[1,i];
				volStampL += left*left;		// calculate RMS volume from the left...
				volStampR += right*right;	// and right channels
				left = buffer[2,i];
				right = buffer[3,i];
				volStampL += left*left;		// calculate RMS volume from the left...
				volStampR += right*right;	// and right channels
				left = buffer[4,i];
				right = buffer[5,i];
				volStampL += left*left;		// calculate RMS volume from the left...
				volStampR += right*right;	// and right channels
				left = buffer[6,i];
				right = buffer[7,i];
				volStampL += left*left;		// calculate RMS volume from the left...
				volStampR += right*right;	// and right channels
			}
			volStampL += volStampR;
			// The sum of squares over all eight channels is divided by positions, not by channels.
			// A buffer of 0.5 everywhere gives sqrt(8 × 0.25) = 1.41. A bufferLength of 0 gives
			// NaN.
			volStampL /= bufferLength;
			volStamp = (float)Math.Sqrt(volStampL);
		}

		internal void adjustVolume(float volume) {
			for (int t=0; t<bufferLength; t++) {
				for (int channel=0; channel<8; channel++) {
					buffer[channel, t] *= volume;
				}
			}
		}
	}
}
