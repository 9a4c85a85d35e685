namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class ArrangementPropertiesDialog : System.Windows.Forms.Form
	{
		public bool wasCancelled = true;
		public string arrangementName;
		public int arrangementLength, arrangementBarSig, arrangementSectionSig, arrangementAccent;
		public ArrangementPropertiesDialog(string name, int length, int barSig, int accent, int sectionSig) { }
	}
}
