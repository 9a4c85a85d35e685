namespace Wavelet_Tracker
{
	/// <summary>
	/// A parameter's control in a MachineParameterWindow: the slider (or label) and its value label.
	/// </summary>
	public class MachineParameterControl
	{
		public MachineParameter parameter;
		/// <summary>
		/// The widget that getParamFromControl compares against the sender of a value change.
		/// </summary>
		public Gtk.Widget windowControl;
		public Gtk.Label windowLabel;
		public string machineName;
	}
}
