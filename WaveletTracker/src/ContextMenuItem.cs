/*
 * Holds a menu entry's label and click handler, plus an optional tick state that starts as null.
 */
using System;
using Gtk;

namespace Wavelet_Tracker {
	internal class ContextMenuItem{
		public string label;
		public EventHandler handler;
		public object ticked;

		public ContextMenuItem(string label, EventHandler handler){
			this.label = label;
			ticked = null;
			this.handler = handler;
		}
	}
}
