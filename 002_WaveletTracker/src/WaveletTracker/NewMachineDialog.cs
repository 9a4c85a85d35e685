namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public class NewMachineDialog : Gtk.Dialog
	{
		public string machineName = "";
		public string machineType = "Event Based";
	}
}
