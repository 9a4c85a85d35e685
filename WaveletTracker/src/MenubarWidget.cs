/*
 * Builds the main window's menu bar with File, Playback and Program menus, wiring each item to a
 * static handler on GtkWindow. Keyboard shortcuts go into an AccelGroup added to the owner window,
 * so they work wherever focus is in that window, not only while a menu is open. The Program menu
 * also nests a two-step confirmation chain that ends in an item whose handler throws an exception.
 */
using System;
using Gtk;
using Gdk;
namespace Wavelet_Tracker {
	internal class MenubarWidget : MenuBar {

		public MenubarWidget(GtkWindow owner) {
			// Setup shortcuts
			AccelGroup accel = new AccelGroup();
			// The accelerators below only fire once this group is attached to the window.
			owner.AddAccelGroup(accel);

			MenuItem mItem = new MenuItem("_File");
			Menu subMenu = new Menu();

			MenuItem openTrack = new MenuItem("_Open...");
			openTrack.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.o, Gdk.ModifierType.ControlMask, AccelFlags.Mask));
			openTrack.Activated += new EventHandler(GtkWindow.openPressed);
			subMenu.Add(openTrack);
			
			MenuItem saveTrack = new MenuItem("_Save");
			saveTrack.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.s, Gdk.ModifierType.ControlMask, AccelFlags.Visible));
			saveTrack.Activated += new EventHandler(GtkWindow.savePressed);
			subMenu.Add(saveTrack);
			
			MenuItem saveAs = new MenuItem("Save _As...");
			// Save As is bound to Ctrl+A, not to a Shift combination.
			saveAs.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.a, Gdk.ModifierType.ControlMask, AccelFlags.Visible));
			saveAs.Activated += new EventHandler(GtkWindow.saveAsPressed);
			subMenu.Add(saveAs);
			
			MenuItem newTrack = new MenuItem("_New");
			newTrack.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.n, Gdk.ModifierType.ControlMask, AccelFlags.Visible));
			newTrack.Activated += new EventHandler(GtkWindow.newPressed);
			subMenu.Add(newTrack);
						
			MenuItem props = new MenuItem("_Properties...");
			props.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.p, Gdk.ModifierType.ControlMask, AccelFlags.Visible));
			props.Activated += new EventHandler(GtkWindow.propsPressed);
			subMenu.Add(props);
			
			mItem.Submenu = subMenu;
			Add(mItem);

			mItem = new MenuItem("_Playback");
			subMenu = new Menu();
			
			MenuItem playItem = new MenuItem("_Play");
			// The transport keys are F5 for play, F6 for stop and F8 for record, with no modifier.
			playItem.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.F5, Gdk.ModifierType.None, AccelFlags.Visible));
			playItem.Activated += new EventHandler(GtkWindow.playPressed);
			subMenu.Add(playItem);

			MenuItem stopItem = new MenuItem("_Stop");
			stopItem.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.F6, Gdk.ModifierType.None, AccelFlags.Visible));
			stopItem.Activated += new EventHandler(GtkWindow.stopPressed);
			subMenu.Add(stopItem);
			
			MenuItem recordItem = new MenuItem("_Record");
			recordItem.AddAccelerator("activate", accel, new AccelKey(Gdk.Key.F8, Gdk.ModifierType.None, AccelFlags.Visible));
			recordItem.Activated += new EventHandler(GtkWindow.recordPressed);
			subMenu.Add(recordItem);

			mItem.Submenu = subMenu;
			Add(mItem);

			mItem = new MenuItem("Pro_gram");
			subMenu = new Menu();
			
			// Help, Configure and About have no accelerators.
			MenuItem helpItem = new MenuItem("_Help...");
			helpItem.Activated += new EventHandler(GtkWindow.helpPressed);
			subMenu.Add(helpItem);
			
			MenuItem configItem = new MenuItem("_Configure...");
			configItem.Activated += new EventHandler(GtkWindow.configPressed);
			subMenu.Add(configItem);
			
			MenuItem aboutItem = new MenuItem("_About...");
			aboutItem.Activated += new EventHandler(GtkWindow.aboutPressed);
			subMenu.Add(aboutItem);
			
			MenuItem crashApp = new MenuItem("Forc_e Crash");
            subMenu.Add(crashApp);

            // Each confirmation level is its own submenu: Force Crash opens Yes, Really, which
            // opens Crash GUI Thread. Only that last item has a handler.
            Menu crashMenu = new Menu();
            MenuItem crashMenuItem = new MenuItem("Yes, R_eally");
            crashMenu.Add(crashMenuItem);
            crashApp.Submenu = crashMenu;

            crashMenu = new Menu();
            MenuItem crashGuiItem = new MenuItem("Crash GUI Thr_ead");
            crashMenu.Add(crashGuiItem);
            crashMenuItem.Submenu = crashMenu;
            crashGuiItem.Activated += new EventHandler(crash_Activated);


			mItem.Submenu = subMenu;
			Add(mItem);
		}

        private void crash_Activated(object sender, EventArgs e)
        {
            // The exception is thrown from an Activated handler, so it rises on the thread running
            // the GTK main loop.
            throw new Exception("I told you so.");
        }
		

	}
}
