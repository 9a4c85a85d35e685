using Gtk;

namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class WaveformSampleEditor
	{
		public WaveformSampleEditor(VPaned p, Sample s) { }
		public void drawControls() { }
	}
}
