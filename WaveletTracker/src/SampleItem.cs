/*
 * Builds a list entry's text: the slot number zero-padded to three digits, then " -> " and the
 * sample's text when there is a sample, so slot 7 reads "007" or "007 -> ...".
 */
using Gtk;

namespace Wavelet_Tracker {
	internal class SampleItem
	{
		public int sampleNum;
		public Sample sample;

		public SampleItem(Sample s, int num){
			sampleNum = num;
			sample = s;
		}

		public override string ToString(){
			string result = "" + sampleNum;
			
			while(result.Length < 3){
				result = "0"+result;
			}
			
			if(sample != null) {
				result = result + " -> " + sample.ToString();
			}

			return result;
		}
	}
}
