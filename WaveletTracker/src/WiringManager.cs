/*
 * Wraps a WiringEditor in a box with vertical and horizontal scrollbars, hands both scrollbars to
 * the editor, and redraws the editor whenever either scrollbar moves.
 */
using System;
using Gtk;

namespace Wavelet_Tracker {
	public class WiringManager:VBox {
		private WiringEditor editor;
		public WiringManager(GtkWindow creator) {

			// Each adjustment starts at 0 within a 0-to-1 range, stepping by 0.1.
			VScrollbar vscroll=new VScrollbar(new Adjustment(0,0,1,0.1,0.1,0.1));
			vscroll.ValueChanged+=new EventHandler(scroll_ValueChanged);
			HScrollbar hscroll=new HScrollbar(new Adjustment(0,0,1,0.1,0.1,0.1));
			hscroll.ValueChanged+=new EventHandler(scroll_ValueChanged);

			HBox topbox=new HBox();
			editor=new WiringEditor(creator, vscroll, hscroll);

			topbox.PackStart(editor,true,true,0);
			topbox.PackStart(vscroll,false,true,0);
			PackStart(topbox,true,true,0);
			PackStart(hscroll,false,true,0);

		}

		private void scroll_ValueChanged (object sender, EventArgs e)
		{
			editor.QueueDraw();
		}
		
		/// <summary>
		/// Initialisation is passed straight on to the editor.
		/// </summary>
		public void initialise()
		{
			editor.initialise();
		}
	}
}
