/*
 * Shows the composition as a zoomable, scrollable wiring diagram and turns GTK input into calls on
 * its widgets. initialise builds one WiringBox per machine and one WiringWire per wire from
 * App.shortcuts; until then painting does nothing. Button, motion and expose events are forwarded
 * to every widget. A right click gathers menu items from the widgets, or, if they offer none, an
 * insert menu built from the machine catalogue. Picking an insert item adds a machine at the click
 * point, turned into composition coordinates through zoom and the scrollbar values.
 */
using System;
using Gdk;
using Gtk;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Collections;

namespace Wavelet_Tracker {
	public class WiringEditor : DrawingArea {
		ArrayList widgets;
		ArrayList menu;

		public int machXSize,machYSize,arrowSize,mouseX,mouseY, width, height;
		public float zoom = 4.0f;
		/// <summary>
		/// (-1, -1) means no wire is being dragged; any other value is the start of the rubber-band
		/// line drawn to the mouse.
		/// </summary>
		public System.Drawing.Point wireDrawPoint = new System.Drawing.Point(-1, -1);
		public GtkWindow owner;
		public WiringWidget newWireSource, newWireDest;
		/// <summary>
		/// When set, the next mouse release rebuilds the widget list through initialise, which
		/// clears the flag again.
		/// </summary>
		public bool doUpdateRefresh;
		public bool cancelEvent;
		/// <summary>
		/// insertItems and insertDefs are parallel lists: the menu item at index i inserts the
		/// machine definition at the same index.
		/// </summary>
		ArrayList insertItems;
		ArrayList insertDefs;

		public string tooltipText;
		public Gdk.Point tooltipLoc = new Gdk.Point();
		public Gtk.Dialog menuWindow;
		Pen workPen;
		public Gtk.Scrollbar hscroll;
		public Gtk.Scrollbar vscroll;


		public WiringEditor(GtkWindow creator, 
							Gtk.VScrollbar vscroll, 
							Gtk.HScrollbar hscroll) :
			base() {

			// remember stuff
			owner = creator;
			this.hscroll = hscroll;
			this.vscroll = vscroll;

			// set up component
			Events = EventMask.ButtonPressMask | EventMask.ExposureMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask;

			// custom colours/fonts
			workPen = new Pen(System.Drawing.Color.FromArgb(220,60,60));

			// enable extended buffering.
			DoubleBuffered = true;
		}

		/// <summary>
		/// Rebuilds the widget list from scratch, so it can be called again after the composition
		/// changes.
		/// </summary>
		public void initialise() {
			// allocate stores
			widgets = new ArrayList();

			CompositionShortcuts shortcuts = App.shortcuts;

			// fill store with machines.
			ArrayList machines = shortcuts.getMachines();
			ArrayList wires = shortcuts.getWires();

			// Boxes are added before wires, so OnPaint draws wires on top of boxes.
			for (int i = 0; i < machines.Count; i++) {
				widgets.Add(new WiringBox((Wavelet_Tracker.CompositionNode)machines[i], this));
			}

			for (int i = 0; i < wires.Count; i++) {
				widgets.Add(new WiringWire((Wavelet_Tracker.CompositionNode)wires[i], this));
			}
			
			doUpdateRefresh = false;
		}

		protected override bool OnExposeEvent(Gdk.EventExpose evnt) {
			OnPaint(evnt.Window.FrameExtents);
			return true;
		}

		protected override bool OnButtonPressEvent(Gdk.EventButton evnt) {
			// The double-click test comes first; GTK also sends plain presses for both clicks, and
			// those still reach MouseDown.
			if (evnt.Type == Gdk.EventType.TwoButtonPress) { 
				WiringEditor_MouseDoubleClick(evnt);
			} else if (evnt.Button == 3) {
				contextMenu_Popup(evnt);
			} else {
				WiringEditor_MouseDown(evnt);
			}
			return true;
		}

		protected override bool OnButtonReleaseEvent(Gdk.EventButton evnt) {
			WiringEditor_MouseUp(evnt);
			return true;
		}

		protected override bool OnMotionNotifyEvent(Gdk.EventMotion evnt) {
			WiringEditor_MouseMove(evnt);
			return true;
		}
		
		/// <summary>
		/// Sizes scale with the window and zoom: for a 600 by 400 area at zoom 4, machXSize is
		/// 600*4/30 = 80, machYSize is 400*4/40 = 40 and arrowSize is 2400/250 = 9.6, which
		/// truncates to 9.
		/// </summary>
		public void OnPaint(Gdk.Rectangle area) {
			// nothing to do if we are not initialised yet
			if (widgets == null) return;
			
			// recalculate sizes, and co-ordinates.
			machXSize = (int) (((float)area.Width * zoom) / 30.0f);
			machYSize = (int) (((float)area.Height * zoom) / 40.0f);
			arrowSize = (int) (((float)area.Width * zoom) / 250.0f);
			width = area.Width;
			height = area.Height;

			Graphics gWin = Gtk.DotNet.Graphics.FromDrawable (GdkWindow);
			gWin.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
			
			// erase background
			Brush backgroundBrush = new SolidBrush(System.Drawing.Color.FromArgb(180, 180,180));
			gWin.FillRectangle(backgroundBrush, new RectangleF(0, 0, width, height));
			backgroundBrush.Dispose();

			// lets draw!
			for (int i = 0; i < widgets.Count; i++) {
				WiringWidget widget = (WiringWidget) widgets[i];
				widget.Paint(gWin, area);
			}

			// tool tip text
			if (tooltipText != null) {
				Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255));
				System.Drawing.Font font = new System.Drawing.Font("", 8);
				gWin.DrawString(tooltipText, font, brush, 
								tooltipLoc.X, tooltipLoc.Y);
				font.Dispose();
				brush.Dispose();
			}

			// new wires?
			if (wireDrawPoint.X != -1) {
				gWin.DrawLine(workPen, wireDrawPoint.X, wireDrawPoint.Y, mouseX, mouseY);
			}
			gWin.Dispose();

			Thread.Sleep(5);
		}

		private void WiringEditor_MouseDown(Gdk.EventButton e) {
			mouseX = (int)e.X;
			mouseY = (int)e.Y;
			cancelEvent = false;

			// Only the left button reaches the widgets, but a press with any other button still
			// closes an open menu.
			if (e.Button == 1) {
				// see if we are dragging a machine
				for (int i = 0; i < widgets.Count; i++) {
					// we will do all mouse-ups to all objects, simplifies things.
					// select boxes
					((WiringWidget) widgets[i]).MouseDown();
				}
			}
			if (menuWindow != null) {
				menuWindow.Destroy();
				menuWindow = null;
			}
		}
		
		private void WiringEditor_MouseMove(Gdk.EventMotion e) {
			mouseX = (int)e.X;
			mouseY = (int)e.Y;
			cancelEvent = false;

			// redraw!
			for (int i = 1; i <= widgets.Count; i++) {
				WiringWidget widget = (WiringWidget) widgets[widgets.Count - i];
				// store widget we are causing tooltip against.
				widget.MouseMove();
			}
		}
		
		/// <summary>
		/// Widgets get two passes. The first, with secondary false, still sees newWireSource and
		/// newWireDest. The wire-drag state is cleared before the second pass, with secondary true.
		/// </summary>
		private void WiringEditor_MouseUp(Gdk.EventButton e) {
			for (int i = 0; i < widgets.Count; i++) {
				// we will do all mouse-ups to all objects, simplifies things.
				// select boxes
				((WiringWidget) widgets[i]).MouseUp(false);
			}
			
			// remove selection
			newWireSource = null;
			newWireDest = null;
			wireDrawPoint = new System.Drawing.Point(-1, -1);
			
			// hide secondary menu.
			for (int i = 0; i < widgets.Count; i++) {
				// we will do all mouse-ups to all objects, simplifies things.
				// select boxes
				((WiringWidget) widgets[i]).MouseUp(true);
			}
			
			if (doUpdateRefresh) initialise();
		}
		
		private void WiringEditor_MouseDoubleClick(Gdk.EventButton e) {
			cancelEvent = false;
			mouseX = (int)e.X;
			mouseY = (int)e.Y;
			
			if (e.Button == 1) {
				for (int i = 0; i < widgets.Count; i++) {
					((WiringWidget) widgets[i]).DoubleClick();
				}
			}
		}
		
		private void contextMenu_Popup(Gdk.EventButton e) {
			// The three lists are rebuilt on each popup, so their indices always match the menu
			// being shown.
			menu = new ArrayList(); // new every time, make sure gc gets the handlers.
			insertItems = new ArrayList();
			insertDefs = new ArrayList();

			for (int i = 1; i <= widgets.Count; i++) {
				WiringWidget widget = (WiringWidget) widgets[widgets.Count - i];
				widget.getMenu(menu);
			}

			// singleton machines come only alone.
			if (menu.Count == 0) {
				ArrayList catalogue = App.machines.getMachineCatalogue();
				Wavelet_Tracker.ContextMenuItem menuItem;

				foreach (Wavelet_Tracker.MachineDefinition machine in catalogue) {
					menuItem = new Wavelet_Tracker.ContextMenuItem(machine.toShortString(), 
					                                               new EventHandler(handleInsert));
					menu.Add(menuItem);
					insertItems.Add(menuItem);
					insertDefs.Add(machine);
				}
			}
			showMenu(e);
		}

		private void showMenu(Gdk.EventButton e) {
			if (menuWindow != null) {
				menuWindow.Destroy();
			}

			// The ContextMenu constructor runs the dialog with Run, so this call returns only
			// after the menu has closed; menuClosed is attached to its Destroyed event.
			menuWindow = new ContextMenu(menu, owner, new EventHandler(menuClosed),  e);
		}

		void menuClosed(object o, EventArgs e) {
			menuWindow = null;
		}

	// inserts
	public void handleInsert(object sender, EventArgs args) {
		// The sender's index in insertItems selects the matching definition in insertDefs.
		Wavelet_Tracker.MachineDefinition def = (Wavelet_Tracker.MachineDefinition) insertDefs[insertItems.IndexOf(sender)];
		// With mouseX 300, width 600 and zoom 4, x is 300/2400 = 0.125 plus the horizontal scroll
		// value. width and height come from the last OnPaint.
		App.shortcuts.insertMachine(((float)mouseX / (width*zoom)) + hScroll(), ((float)mouseY / (height*zoom)) + vScroll(), def);
		App.compositionChangedRefresh();
	}

	/// <summary>
	/// Returns the first box whose isMachine matches the name, or null if none does.
	/// </summary>
	public WiringBox boxByName(string machine) {
		for (int i = 0; i < widgets.Count; i++) {
			WiringWidget widget = (WiringWidget)widgets[i];
			if ((widget is WiringBox) && ((WiringBox)widget).isMachine(machine)) {
				return (WiringBox)widget;
			}
		}
		return null;
	}

	public float hScroll() {
		return (float)hscroll.Value;
	}

	public float vScroll() {
		return (float)vscroll.Value;
	}
	}

}
