using System.Collections.Generic;

namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class PCMSample : Sample
	{
		public float[,] sampleData = new float[1, 0];
		public int sampleLength, numChannels = 1, sampleRate = 44100;
		public PCMSample() { sampleType = "PCM (libsndfile)"; }
		public override Sample newInstance() { return new PCMSample(); }
		public override Sample newInstance(CompositionNode sampleDef) { return new PCMSample(); }
		public override bool canParseFile(string fileName) { return false; }
		public override void loadFile(string fileName) { }
		protected override void writeDataToNodeImpl() { }
		protected override void readDataFromNode() { }
		public override void newSample(object[] args) { }
		public override List<SoundEvent> getSampleEvents(long startTime, long endTime) { return new List<SoundEvent>(); }
	}
}
