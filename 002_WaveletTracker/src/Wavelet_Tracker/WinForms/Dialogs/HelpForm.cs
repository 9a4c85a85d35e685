namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class HelpForm : System.Windows.Forms.Form
	{
		public HelpForm(bool modal) { }
	}
}
