using System;
using System.Collections;

using System.Drawing;

using Gtk;
using Gdk;
using GLib;
namespace Wavelet_Tracker {
	//
	// Like a dialog box, but looks like a menu.
	//
	public class ContextMenu : Gtk.Dialog {
		//
		// user constants
		//
		private const int IMAGE_SIZE = 10;
		/// <summary>
		/// Rows are ITEM_SIZE pixels tall. At most MAX_ITEMS rows show, and the window is one row
		/// taller than its content.
		/// </summary>
		private const int ITEM_SIZE = 20;
		private const int MAX_ITEMS = 10;
		private const int MENU_WIDTH = 150;


		//
		// mouse constants
		//
		static public int mouseX;
		/// <summary>
		/// Position of the button event that opened the latest menu. These are static, so every
		/// menu shares one pair.
		/// </summary>
		static public int mouseY;

		//
		// variables
		//
		ArrayList menuItems;
		/// <summary>
		/// The item at list index k is drawn on row k - displayOffset, and a click on row r picks
		/// item r + displayOffset.
		/// </summary>
		int displayOffset;
		/// <summary>
		/// Set while an auto-scroll timer is pending, so repeated redraws arm only one timer at a
		/// time.
		/// </summary>
		bool timeOut;
		Gdk.Image yesImage, noImage;

		// constructor
		//

		public ContextMenu(ArrayList menuItems, GtkWindow owner, EventHandler handler, Gdk.EventButton e) : 
		base("", 
			     owner, 
			     DialogFlags.NoSeparator) {
			// remember mouse co-ords
			mouseX=(int)e.X;
			mouseY=(int)e.Y;

			// hook up event handlers.
			this.menuItems = menuItems;

			if (menuItems.Count > MAX_ITEMS) {
				// Long menus start one row down, leaving row 0 for the up arrow. That arrow is
				// drawn only once an item has scrolled onto row 0.
				displayOffset = -1;
			}

			// make images
			yesImage = new Gdk.Image(Gdk.ImageType.Fastest, 
							 Gdk.Visual.System, 
							 IMAGE_SIZE, 
							 IMAGE_SIZE);

			noImage = new Gdk.Image(Gdk.ImageType.Fastest, 
						Gdk.Visual.System,
						IMAGE_SIZE,
						IMAGE_SIZE);
			// Solid squares that drawItem uses to mark ticked and unticked items.
			for (int i = 0; i < IMAGE_SIZE; i++) {
				for (int j = 0; j < IMAGE_SIZE; j++) {
					yesImage.PutPixel(i,j,0x0000ff00);
					noImage.PutPixel(i,j,0x00ff0000);
				}
			}
			// set up window properties
			Decorated = false;
			// One spare row beyond the items, capped at MAX_ITEMS + 1 rows: 4 items give 100 px,
			// 15 items give 220 px.
			if (menuItems.Count < MAX_ITEMS) {
				DefaultSize = new Gdk.Size(MENU_WIDTH, (menuItems.Count + 1) * ITEM_SIZE);
			} else {
				DefaultSize = new Gdk.Size(MENU_WIDTH, (MAX_ITEMS + 1) * ITEM_SIZE);
			}
				

			// Without PointerMotionMask no motion events arrive, so neither the hover highlight
			// nor auto-scrolling would update.
			Events = Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ExposureMask | Gdk.EventMask.ButtonReleaseMask | Gdk.EventMask.PointerMotionMask;
			SetPosition(WindowPosition.Mouse);
			
			// hook up destroy event
			Destroyed += handler;

			// The Destroyed handler is attached before the blocking Run, so the caller hears of
			// every way the menu closes.
			ShowAll();

			// run dialog (blocking)
			Run();
		}

		// callbacks

		// mouse has left our window
		protected override bool OnLeaveNotifyEvent(EventCrossing evnt) {
			// placing the window sends a leave too: keep open while the pointer is over us
			int x, y;
			// GetPointer gives window coordinates, so this tests the pointer against our own
			// allocation.
			GetPointer(out x, out y);
			if (x >= 0 && y >= 0 && x < Allocation.Width && y < Allocation.Height) return false;
			// destroy ourselves then cleanup parent (WiringEditor) is notified.
			Destroy();
			return false;
		}

		// process mouse click
		protected override bool OnButtonPressEvent(EventButton evnt) {
			int y = (int)evnt.Y;

			// Item rows start IMAGE_SIZE below their slot: y = 55 gives (55 - 10) / 20 = row 2.
			int index = (y - IMAGE_SIZE) / ITEM_SIZE;
			// the first and last rows of a long menu hold its scroll arrows, not items: a click there keeps the menu open
			if (menuItems.Count > MAX_ITEMS && (index <= 0 || index >= MAX_ITEMS - 1)) return false;
			// destroy ourselves then cleanup parent (WiringEditor) is notified.
			Destroy();
			// From here the index is a list position. A click outside the list, or on an item
			// without a handler, only closes the menu.
			index += displayOffset;

			if (index >= 0 && index < menuItems.Count) {
				ContextMenuItem item = (ContextMenuItem)menuItems[index];
				if (item.handler != null) { 
					item.handler(item, null);
				}
			}
			return false;
		}

		// mouse moved inside window, redraw
		protected override bool OnMotionNotifyEvent(EventMotion evnt) {
			// Every move redraws, because the expose handler both highlights the row under the
			// pointer and arms auto-scroll.
			QueueDraw();
			return false;
		}

		// computer window, party time
		protected override bool OnExposeEvent(EventExpose evnt) {
			// get the rectangle of this window
			Gdk.Window w = evnt.Window;
			int winX, winY;
			Gdk.ModifierType mask;
			w.GetPointer(out winX, out winY, out mask);

			int width, height;
			Gdk.Rectangle rect = evnt.Window.FrameExtents;
			width = rect.Width;
			height = rect.Height;

			// draw out background. got to write the lowlevel code a appease dumb-ass gdk-sharp.
			Gdk.GC gc = new Gdk.GC(w);
			gc.RgbFgColor = new Gdk.Color(180, 180, 180);
			w.DrawRectangle(gc, true, new Gdk.Rectangle(0,0,width-1,height-1));
			gc.RgbFgColor = new Gdk.Color(0,0,0);
			w.DrawRectangle(gc, false, new Gdk.Rectangle(0,0,width-1,height-1));

			// draw icons.
			int count=menuItems.Count;
			int drawingOffset = -displayOffset;

			foreach(ContextMenuItem item in menuItems) {
				if (count <= MAX_ITEMS) { // whole menu fits, therefore no arrows.
					drawItem(w,gc, drawingOffset, item, winY);
				} else if (drawingOffset == 0) { // up arrow at top
					gc.RgbFgColor = new Gdk.Color(0,0,0);
					w.DrawPolygon(gc, true, new Gdk.Point[] { new Gdk.Point(MENU_WIDTH/2, 3), 
							new Gdk.Point(MENU_WIDTH/2+10,ITEM_SIZE-3), 
							new Gdk.Point(MENU_WIDTH/2-10, ITEM_SIZE-3) });
					// Each redraw with the pointer on the arrow row arms one 250 ms timer, so
					// holding the pointer there keeps scrolling a row at a time.
					if (winY >= 0 && winY < ITEM_SIZE && displayOffset > -2 && !timeOut) {
						// auto scroll up
						timeOut = true;
						GLib.Timeout.Add(250,new GLib.TimeoutHandler(moveUp));
					}
				} else if (drawingOffset == 9) { // down arrow at bottom
					// Row 9 spans 200 to 220 px, the last row of a full 220 px window.
					int y = drawingOffset * ITEM_SIZE + ITEM_SIZE;
					gc.RgbFgColor = new Gdk.Color(0,0,0);
					w.DrawPolygon(gc, true, new Gdk.Point[] { new Gdk.Point(MENU_WIDTH/2, y + ITEM_SIZE-3), 
							new Gdk.Point(MENU_WIDTH/2+10,y + 3), 
							new Gdk.Point(MENU_WIDTH/2-10, y + 3) });
					if (winY >= y && winY < (y+ITEM_SIZE) && displayOffset < count-MAX_ITEMS+2 && !timeOut) {
						// auto scroll down
						timeOut = true;
						GLib.Timeout.Add(250,new GLib.TimeoutHandler(moveDown));
					}
				} else if (drawingOffset > 0 && drawingOffset < MAX_ITEMS-1) { // normal icons
					drawItem(w,gc, drawingOffset, item, winY);
				}

				drawingOffset++;
			}
			return false;
		}

		// callbacks (for auto scrolling)
		protected bool moveUp() {
			displayOffset--;
			QueueDraw();
			// Cleared only after the step, so the next redraw can arm the following one.
			timeOut = false;
			return false; // do not reschedule
		}

		protected bool moveDown() {
			displayOffset++;
			QueueDraw();
			timeOut = false;
			return false; // do not reschedule
		}

		// helpers
		private void drawItem(Gdk.Window win, Gdk.GC gc, int drawingOffset, ContextMenuItem item, int mouseY) {
			// Rows outside 0..MAX_ITEMS are not drawn.
			if (drawingOffset < 0) return;
			if (drawingOffset > MAX_ITEMS) return;

			int y = drawingOffset * ITEM_SIZE + IMAGE_SIZE;
			// if we are on this line, highlight it!
			if (mouseY >= y && mouseY < (y + ITEM_SIZE))  {
				gc.RgbFgColor = new Gdk.Color(220,220,220);
				win.DrawRectangle(gc, true, new Gdk.Rectangle(2, y+2, MENU_WIDTH-4,ITEM_SIZE-4));
			}
			// draw item.
			gc.RgbFgColor = new Gdk.Color(0,0,0);
			Pango.Layout layout = CreatePangoLayout(item.label);
			win.DrawLayout(gc, IMAGE_SIZE + 5, y+2, layout);

			// ticked is null for items with no tick box; otherwise it is a boxed bool.
			if (item.ticked != null) {
				if ((bool)item.ticked) {
					win.DrawImage(gc, yesImage, 0, 0, 3, y+3, IMAGE_SIZE, IMAGE_SIZE);
				} else {
					win.DrawImage(gc, noImage, 0, 0, 3, y+3, IMAGE_SIZE, IMAGE_SIZE);
				}
			}
		}

		// dialog close (handle via ESC key)
		protected override void OnClose() {
			base.OnClose();
			// Escape arrives here, and Destroy then runs the caller's Destroyed handler.
			Destroy();
		}
	}
}
