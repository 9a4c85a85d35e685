namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class DYKForm : System.Windows.Forms.Form
	{
		public DYKForm(int dykNum, string dykSpecial, string phoneHomeReply) { }
	}
}
