using Gtk;

namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class PCMSampleEditor
	{
		public PCMSampleEditor(VPaned p, Sample s) { }
		public void drawControls() { }
	}
}
