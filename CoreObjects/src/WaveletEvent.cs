/*
 * Holds one wavelet as a sound event: its frequency, amplitude, length in cycles, phase and start
 * time; calcEndpoints derives endTime from these once they are set.
 */
namespace Wavelet_Tracker
{
	public class WaveletEvent:SoundEvent
	{
		//constructor
		public WaveletEvent(float f,float a,float l,float p,long t)
		:base(0,0,EventType.AUDIO_WAVELETS)
		{
			frequency=f;
			amplitude=a;
			this.length=l;
			phase=p;
			startTime=t;
		}
		
		//calculate the ending time
		public void calcEndpoints()
		{
			// Cycles divided by hertz gives seconds; for example, 100 cycles at 440 Hz is about
			// 0.227 s, which becomes 227272727 after scaling by 10^9.
			double duration=length/frequency;
			endTime=startTime+(long)(duration*1000000000);
		}

		//for debugging
		public override string ToString()
		{
			string outp="Wavelet: ";
			outp+="Freq="+(int)frequency+"Hz  ";
			outp+="Amp="+(int)(amplitude*100)+"%  ";
			outp+="Len="+this.length+" Cycles  ";
			outp+="Phase="+phase+"  ";
			outp+="Time="+startTime+"s  ";
			return outp;
		}

		//public members
		public float frequency;
		public float amplitude;
		public float length;
		public float phase;
		public float xPos;
		public float yPos;
		public float zPos;
	}
}
