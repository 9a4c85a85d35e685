/*
 * Gtk# front end for the tracker. The constructor registers default window, font and tip
 * preferences in the inherited systemPrefs list. runGUI then sets up GLib/GDK threading, builds
 * the GtkWindow, starts a 45 ms timer on its timerTick and runs the GTK main loop until it quits.
 * Most other overrides pass straight through to editors held by that window, so they need runGUI
 * to have created it first; only isVisible checks for a missing window. The dialog helpers build
 * modal Gtk.Dialogs parented to App.window's handle and destroy them once Run returns. showMessage
 * only queues text in waitingMessages, while doShowMessageReally actually puts a dialog on screen.
 */
namespace Wavelet_Tracker
{
	using System;
	using System.Collections;
	using System.IO;
	using GLib;
	using Gdk;
	using Gtk;

	public class GtkGUI: GUIBase
	{
		/// <summary>
		/// Set only by runGUI and null until then, which is why isVisible tests it before reading
		/// Visible.
		/// </summary>
		GtkWindow window;
		
		public GtkGUI():base()
		{
			// Set up predefined prefs
			SystemPreference sPref;

			sPref = new SystemPreference();
			sPref.prefName = "Window Width";
			sPref.prefValue = 800;
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "Window Height";
			sPref.prefValue = 600;
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "Window Top";
			sPref.prefValue = 10;
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "Window Left";
			sPref.prefValue = 10;
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "Window Maximised";
			sPref.prefValue = false;
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "Font Scale";
			sPref.prefValue = 1.0;
			// Eleven choices from 60% to 140% in steps of 8 points. For example, index 3 is 60 +
			// 3×8 = 84%, stored as 0.84. The default 1.0 equals option 5.
			sPref.prefOptions = new PreferenceOption[11];
			sPref.prefOptions[0] = new PreferenceOption("060%", 0.60);
			sPref.prefOptions[1] = new PreferenceOption("068%", 0.68);
			sPref.prefOptions[2] = new PreferenceOption("076%", 0.76);
			sPref.prefOptions[3] = new PreferenceOption("084%", 0.84);
			sPref.prefOptions[4] = new PreferenceOption("092%", 0.92);
			sPref.prefOptions[5] = new PreferenceOption("100%", 1.0);
			sPref.prefOptions[6] = new PreferenceOption("108%", 1.08);
			sPref.prefOptions[7] = new PreferenceOption("116%", 1.16);
			sPref.prefOptions[8] = new PreferenceOption("124%", 1.24);
			sPref.prefOptions[9] = new PreferenceOption("132%", 1.32);
			sPref.prefOptions[10] = new PreferenceOption("140%", 1.40);
			systemPrefs.Add(sPref);

			//DYK
			sPref = new SystemPreference();
			sPref.prefName = "DYK Number";
			sPref.prefValue = 0;
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "Show 'Do You Know' Tips";
			sPref.prefValue = true;
			// A two-choice boolean preference whose default true matches the "Yes" entry.
			sPref.prefOptions = new PreferenceOption[2];
			sPref.prefOptions[0] = new PreferenceOption("Yes", true);
			sPref.prefOptions[1] = new PreferenceOption("No", false);
			systemPrefs.Add(sPref);

			sPref = new SystemPreference();
			sPref.prefName = "DYK Special";
			sPref.prefValue = "This is a special DYK, it shows once and then goes away.";
			sPref.prefOptions = new PreferenceOption[0];
			systemPrefs.Add(sPref);
		}

		public override bool initialise()
		{
			return true;
		}

		public override void runGUI()
		{
			try
			{
				// GLib thread support is set up before Gdk.Threads.Init, and both come before
				// Gtk.Application.Init.
				if(!GLib.Thread.Supported)
					GLib.Thread.Init();

				Gdk.Threads.Init();
				// This thread takes the GDK lock here and holds it for the whole main loop; Leave
				// releases it once Run returns normally.
				Gdk.Threads.Enter();
				Gtk.Application.Init();

				window = new GtkWindow(this);
				window.initialise();

				window.ShowAll();
				// GLib calls timerTick about every 45 ms on the main loop for as long as the
				// handler keeps returning true.
				GLib.Timeout.Add(45, new TimeoutHandler(window.timerTick));

				// Gtk# would end the process on an exception in a handler: end the loop and crash below instead
				Exception crash = null;
				GLib.ExceptionManager.UnhandledException += delegate(GLib.UnhandledExceptionArgs args)
				{
					crash = (Exception)args.ExceptionObject;
					args.ExitApplication = false;
					Gtk.Application.Quit();
				};

				// Blocks until Gtk.Application.Quit is called, either by normal closing or by the
				// handler above. A captured exception is then rethrown, wrapped, so the catch
				// below reports it with the original as InnerException.
				Gtk.Application.Run();
				if(crash != null)
					throw new Exception("Unhandled exception in the GUI thread", crash);
				Gdk.Threads.Leave();
			}
			catch(Exception e)
			{
				// Cleared first, so the rest of the application sees the GUI as stopped before the
				// crash is sent, logged and shown.
				App.isRunning = false;

				string sErr = "The application crashed while GUIING:\r\n\r\n" + e.ToString() + "\r\n\r\nPlease report this error to the development team.";
				PhoneHome.phoneHome("CRASH!\r\n\r\n" + sErr, "");
				Logger.writeError(sErr, "GUI");
				ErrorDialog.Show(sErr);

				try
				{
					// A rethrown crash skips the normal Leave above, so the lock is released here
					// instead. If the failure came before Enter, there is no lock to release.
					Gdk.Threads.Leave();
				}
				catch(Exception)
				{
					//Ignore this exception, we are crashing anyway...
				}
			}
		}

		public override void doConfig()
		{
			GtkWindow.configPressed(null, null);
		}

		/// <summary>
		/// Like the other pass-through methods below, this reads through window and so needs runGUI
		/// to have built it.
		/// </summary>
		public override int getEndMarker()
		{
			return window.arrangementManager.getEndMarker();
		}

		public override int getStartMarker()
		{
			return window.arrangementManager.getStartMarker();
		}

		public override float recommendedFontSize()
		{
			return 9;
		}

		public override void invokeClose()
		{
			window.Destroy();
		}

		public override bool isVisible()
		{
			if(window == null)
				return false;

			return window.Visible;
		}

		public override void machineWindowClosing(object machineWindow)
		{
			window.floatingWindows.Remove(machineWindow);
		}

		public override void openMachineWindow(string machineName)
		{
			// Each call adds a new MachineParameterWindow to the list, even for a name that is
			// already open; machineWindowClosing removes the given object.
			window.floatingWindows.Add(new MachineParameterWindow(machineName));
		}

		public override void arrangementEditorRebuild()
		{
			window.arrangementManager.initialise();
		}

		public override void arrangementEditorRefresh()
		{
			window.arrangementManager.setupColumns();
		}

		public override void patternEditorRebuild()
		{
			window.patternManager.initialise();
		}

		public override void patternEditorRefresh()
		{
			window.patternManager.refreshPattern(null);
		}

		public override void wiringEditorRebuild()
		{
			window.wiringEditor.initialise();
			window.wiringEditor.QueueDraw();
		}

		public override void sampleEditorRebuild()
		{
			window.sampleManager.initialise();
		}

		/// <summary>
		/// Returns true only when the caller should abandon its action, which happens on Cancel or
		/// on closing the dialog. Yes saves through App.saveFile and returns false, and No returns
		/// false without saving. An unchanged composition returns false without showing any dialog.
		/// </summary>
		public override bool checkSaveFile(string cancelStr)
		{
			// Check if actually needed
			if(!App.shortcuts.compositionHasChanged())
				return false;	//Don't need to indo

			// Ask what to do
			Gtk.Dialog dlg = new Gtk.Dialog("Do you want to save your work?", (Gtk.Window)App.window.getWindowHandle(), Gtk.DialogFlags.Modal);
			dlg.AddButton(Gtk.Stock.Yes, Gtk.ResponseType.Yes);
			dlg.AddButton(Gtk.Stock.No, Gtk.ResponseType.No);
			dlg.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
			dlg.DefaultResponse = Gtk.ResponseType.Cancel;
			dlg.VBox.PackStart(new Gtk.Label("Do you want to save your work before proceeding?\r\n\r\n" + cancelStr));
			dlg.SetDefaultSize(320, 160);
			dlg.ShowAll();
			// Run blocks in a nested loop until a button is pressed or the dialog is closed, and
			// returns the ResponseType as an int compared below.
			int result = dlg.Run();
			dlg.Destroy();

			if(result == (int)Gtk.ResponseType.Cancel || result == (int)Gtk.ResponseType.DeleteEvent)
				return true;	//We are cancelling
			else if(result == (int)Gtk.ResponseType.Yes)
				App.saveFile(null, null, false);

			return false;	//Don't cancel
		}

		public ArrayList waitingMessages = new ArrayList();
		public override void showMessage(string message, string caption)
		{
			// Always in the main thread!
			waitingMessages.Add(new string[2]{caption, message});
		}

		internal void doShowMessageReally(string message, string caption)
		{
			try
			{
				// No icon in GTK!
				Gtk.Dialog dlg = new Gtk.Dialog(caption, (Gtk.Window)App.window.getWindowHandle(), Gtk.DialogFlags.Modal | Gtk.DialogFlags.NoSeparator);
				dlg.AddButton(Gtk.Stock.Ok, Gtk.ResponseType.Ok);
				dlg.DefaultResponse = Gtk.ResponseType.Ok;
				Gtk.ScrolledWindow scroll = new ScrolledWindow();
				dlg.VBox.PackStart(scroll, true, true, 0);
				Gtk.Label lbl = new Gtk.Label(message);
				lbl.WidthRequest = 275;
				// The label sits in a scrolled viewport with a fixed 275-pixel width and wrapping,
				// so long text scrolls inside the 320×160 default size instead of growing the
				// dialog.
				scroll.AddWithViewport(lbl);
				lbl.Wrap = true;
				dlg.SetDefaultSize(320, 160);
				dlg.ShowAll();
				dlg.Run();
				dlg.Destroy();
			}
			catch(Exception e)
			{
				// The message text goes into the new exception so the report shows which message
				// could not be displayed.
				throw new Exception("Couldn't show \r\n\r\n" + message + "\r\n\r\n" + e.ToString());
			}
		}

		public override bool showQuestion(string message, string caption)
		{
			// No icon in GTK!
			Gtk.Dialog dlg = new Gtk.Dialog(caption, (Gtk.Window)App.window.getWindowHandle(), Gtk.DialogFlags.Modal | Gtk.DialogFlags.NoSeparator);
			dlg.AddButton(Gtk.Stock.Yes, Gtk.ResponseType.Yes);
			dlg.AddButton(Gtk.Stock.No, Gtk.ResponseType.No);
			// With no default response, Enter picks neither answer. Only Yes returns true; No or
			// closing the window gives false.
			dlg.DefaultResponse = Gtk.ResponseType.None;
			Gtk.ScrolledWindow scroll = new ScrolledWindow();
			dlg.VBox.PackStart(scroll, true, true, 0);
			Gtk.Label lbl = new Gtk.Label(message);
			lbl.WidthRequest = 275;
			scroll.AddWithViewport(lbl);
			lbl.Wrap = true;
			dlg.SetDefaultSize(320, 160);
			dlg.ShowAll();
			int result = dlg.Run();
			dlg.Destroy();
			return result == (int)Gtk.ResponseType.Yes;
		}

		public override object getWindowHandle()
		{
			return window;
		}

		public override string chooseSaveFile(string ext, string initialDir)
		{
			FileChooserDialog fc = new FileChooserDialog("Save File...", (GtkWindow)getWindowHandle(), Gtk.FileChooserAction.Save);
			fc.DoOverwriteConfirmation = true;
			fc.Filter = new FileFilter();
			// ext is added as a shell-style glob pattern, so only file names matching it are
			// listed.
			fc.Filter.AddPattern(ext);
			fc.SetCurrentFolder(initialDir);
			fc.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
			fc.AddButton(Gtk.Stock.Save, Gtk.ResponseType.Ok);
			fc.DefaultResponse = Gtk.ResponseType.Ok;
			int fcResult = fc.Run();
			// The filename is read before Destroy because the dialog is gone afterwards. Cancel or
			// closing the chooser returns null.
			string fileString = fc.Filename;
			fc.Destroy();

			if(fcResult == (int)Gtk.ResponseType.Ok)
				return fileString;

			return null;
		}
	}
}
