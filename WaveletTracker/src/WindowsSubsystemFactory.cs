/*
 * Factory that answers each request for a GUI with a new GtkGUI.
 */
using Gtk;
using Gdk;

using Wavelet_Tracker;

namespace Wavelet_Tracker
{
	public class WindowsSubsystemFactory : SubsystemFactory
	{
		public override GUIBase createGUI() {
			return new GtkGUI();
		}
	}
}
