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
			timeStamp = -1;
		}

		internal void calcVolStamp() {
            float volStampL = 0f;
			float volStampR = 0f;
			for (int i=0; i<bufferLength; i++) {
				float tVal = buffer[0,i];
				float tVal2 = buffer[1,i];
				volStampL += tVal*tVal;		// calculate RMS volume from the left...
				volStampR += tVal2*tVal2;	// and right channels
				tVal = buffer[2,i];
				tVal2 = buffer[3,i];
				volStampL += tVal*tVal;		// calculate RMS volume from the left...
				volStampR += tVal2*tVal2;	// and right channels
				tVal = buffer[4,i];
				tVal2 = buffer[5,i];
				volStampL += tVal*tVal;		// calculate RMS volume from the left...
				volStampR += tVal2*tVal2;	// and right channels
				tVal = buffer[6,i];
				tVal2 = buffer[7,i];
				volStampL += tVal*tVal;		// calculate RMS volume from the left...
				volStampR += tVal2*tVal2;	// and right channels
			}
			volStampL += volStampR;
			volStampL /= bufferLength;
			volStamp = (float)Math.Sqrt(volStampL);
		}

		internal void adjustVolume(float p) {
			for (int t=0; t<bufferLength; t++) {
				for (int cInd=0; cInd<8; cInd++) {
					float val = buffer[cInd, t];
					val *= p;
					buffer[cInd, t] = val;
				}
			}
		}
	}
}
