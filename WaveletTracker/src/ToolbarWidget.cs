/*
 * Gtk.Toolbar of icon buttons for file, transport, configuration and help actions, each wired to a
 * static handler on GtkWindow. newToolButton loads each icon from the images folder under
 * App.applicationDirectory, scales it to 32×32 and attaches a tooltip. If the image cannot be
 * loaded, it returns a stock error-icon button instead, so the toolbar still builds and the click
 * handler is still attached.
 */
namespace Wavelet_Tracker
{
	using System;
	using GLib;
	using Gtk;

	internal class ToolbarWidget: Gtk.Toolbar
	{
		/// <summary>
		/// One Tooltips object is shared by every button this toolbar creates.
		/// </summary>
		private Gtk.Tooltips tips = new Gtk.Tooltips();  

		public ToolbarWidget(GtkWindow owner):base()
		{
			// Icons-only style hides labels, so the text given to newToolButton is seen only as a
			// tooltip.
			ToolbarStyle = ToolbarStyle.Icons;

			// Open file
			Gtk.ToolButton open = newToolButton(App.applicationDirectory + "images/open.gif", "Open");
			if(open != null)
			{
				open.Clicked += new EventHandler(GtkWindow.openPressed);
				// Positions 0 to 12 are given in increasing order, so each item lands after the
				// previous one and the order of the Insert calls is the left-to-right order on
				// screen.
				Insert(open, 0);

				// Save file
				Gtk.ToolButton save = newToolButton(App.applicationDirectory + "images/save.gif", "Save");
				save.Clicked += new EventHandler(GtkWindow.savePressed);
				Insert(save, 1);

				// Save as file
				Gtk.ToolButton saveAs = newToolButton(App.applicationDirectory + "images/saveas.gif", "Save As...");
				saveAs.Clicked += new EventHandler(GtkWindow.saveAsPressed);
				Insert(saveAs, 2);

				// New file
				Gtk.ToolButton _new = newToolButton(App.applicationDirectory + "images/new.gif", "New");
				_new.Clicked += new EventHandler(GtkWindow.newPressed);
				Insert(_new, 3);

				// Properties
				Gtk.ToolButton properties = newToolButton(App.applicationDirectory + "images/config.gif", "Properties");
				properties.Clicked += new EventHandler(GtkWindow.propsPressed);
				Insert(properties, 4);

				// Separator
				Gtk.SeparatorToolItem s1 = new SeparatorToolItem();
				Insert(s1, 5);

				// Stop
				Gtk.ToolButton stop = newToolButton(App.applicationDirectory + "images/stop.gif", "Stop");
				stop.Clicked += new EventHandler(GtkWindow.stopPressed);
				Insert(stop, 6);

				// Play
				Gtk.ToolButton play = newToolButton(App.applicationDirectory + "images/play.gif", "Play");
				play.Clicked += new EventHandler(GtkWindow.playPressed);
				Insert(play, 7);

				// Record
				Gtk.ToolButton record = newToolButton(App.applicationDirectory + "images/record.gif", "Record");
				record.Clicked += new EventHandler(GtkWindow.recordPressed);
				Insert(record, 8);

				// Separator
				s1 = new SeparatorToolItem();
				Insert(s1, 9);

				// Config
				Gtk.ToolButton cfg = newToolButton(App.applicationDirectory + "images/config.gif", "Config");
				cfg.Clicked += new EventHandler(GtkWindow.configPressed);
				Insert(cfg, 10);

				// Help
				Gtk.ToolButton help = newToolButton(App.applicationDirectory + "images/help.gif", "Help");
				help.Clicked += new EventHandler(GtkWindow.helpPressed);
				Insert(help, 11);

				// About
				Gtk.ToolButton about = newToolButton(App.applicationDirectory + "images/about.gif", "About");
				about.Clicked += new EventHandler(GtkWindow.aboutPressed);
				Insert(about, 12);
			}
		}

		private Gtk.ToolButton newToolButton(string imagefile, string text)
		{
			Gtk.Image img = null;
			try
			{
				Gdk.Pixbuf imgbuf = null;
				imgbuf = new Gdk.Pixbuf(imagefile);
				// ScaleSimple returns a new 32×32 pixbuf; Hyper is GDK's highest-quality, slowest
				// interpolation.
				imgbuf = imgbuf.ScaleSimple(32, 32, Gdk.InterpType.Hyper);
				img = new Gtk.Image(imgbuf);
			}
			catch(System.Exception)
			{
				// Just ignore this error, a missing bitmap isn't a critical error
			}
			// A failed load or scale leaves img null. The fallback button shows the stock error
			// icon and gets no text and no tooltip.
			if (img == null)
				return new Gtk.ToolButton(Gtk.Stock.DialogError);

			Gtk.ToolButton btn = new Gtk.ToolButton(img, text);
			btn.SetTooltip(tips, text, "");
			return btn;
		}
	}
}
