/*
 * Base class for the items in the wiring editor. The editor forwards paint, mouse and menu calls
 * to each item, and calls MouseUp twice per release: first with false, then with true.
 */
using System.Drawing;
using System.Collections;
using Gdk;
using Gtk;

namespace Wavelet_Tracker {
	public abstract class WiringWidget {
		protected bool isBeingDragged;
		protected WiringEditor owner;

		public abstract void Paint(Graphics g, Gdk.Rectangle area);
		public abstract void MouseDown();
		public abstract void MouseMove();
		public abstract void MouseUp(bool secondary);
		public abstract void getMenu(ArrayList menu);
		public abstract void DoubleClick();
	}
}
