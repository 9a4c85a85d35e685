namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class ConfigDialog : System.Windows.Forms.Form
	{
		public ConfigDialog() { }
	}
}
