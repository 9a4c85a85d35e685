/*
 * Drives the program's GTK widgets and dialogs in-process: private handlers and fields are reached
 * by reflection, and key and button presses are sent to real GDK windows through P/Invoke to GDK's
 * test functions. Modal dialogs and menus block inside their own loop, so before opening one a
 * test schedules GLib timeouts with atWindow; those callbacks find the shown window and act on it,
 * and the test removes the timeouts afterwards whether or not they fired. runFor pumps pending
 * events for a fixed time so timers and redraws run between steps. The static constructor
 * initialises GTK once, before any widget of the class is made.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Gtk;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	/// <summary>
	/// The GUI's own widgets and dialogs on a display (.ci/run starts Xvfb when there is none), driven through
	/// their handlers as a click or a key drives them; keys and clicks on a window go through GDK's test events.
	/// </summary>
	public class GuiTests : AppTest
	{
		/// <summary>
		/// Public and non-public instance members alike, so private handlers and widget fields can
		/// be called and read.
		/// </summary>
		const BindingFlags member = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// These entry points come from the GTK 2 X11 build of GDK, so the tests need that library
		/// and an X display.
		/// </summary>
		[DllImport("libgdk-x11-2.0.so.0")] static extern bool gdk_test_simulate_key(IntPtr window, int x, int y, uint keyval, int modifiers, int type);
		[DllImport("libgdk-x11-2.0.so.0")] static extern bool gdk_test_simulate_button(IntPtr window, int x, int y, uint button, int modifiers, int type);
		[DllImport("libgdk-x11-2.0.so.0")] static extern IntPtr gdk_event_new(int type);
		/// <summary>
		/// Passed as the event type to the simulate calls and to gdk_event_new.
		/// </summary>
		const int KEY_PRESS = 8, BUTTON_PRESS = 4;

		/// <summary>
		/// GTK must be initialised before any widget or main-loop call; a static constructor runs
		/// once, before the first test of the class touches GTK.
		/// </summary>
		static GuiTests() { Gtk.Application.Init(); }

		static object field(Type type, object o, string name) { return type.GetField(name, member).GetValue(o); }

		static void call(Type type, object o, string method, params object[] args)
		{
			// Invoke wraps any exception from the handler in TargetInvocationException; throwing
			// the inner one makes a failure show the handler's own exception type.
			try { type.GetMethod(method, member).Invoke(o, args); } catch (TargetInvocationException e) { throw e.InnerException; }
		}

		/// <summary>Runs the main loop for a while, as the program does between a user's steps.</summary>
		static void runFor(int ms)
		{
			// Drains every pending event without blocking, sleeps 10 ms and repeats until the time
			// is up; 300 ms gives about 30 rounds.
			for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
				while (Gtk.Application.EventsPending()) Gtk.Application.RunIteration(false);
		}

		/// <summary>Calls the action with the shown toplevel window of the type and title once the modal loop runs.</summary>
		static uint atWindow(int ms, Type type, string title, Action<Gtk.Window> action)
		{
			// Returning false makes the timeout fire once; it runs on the main loop, including a
			// modal dialog's nested loop, and acts on every visible toplevel of the type whose
			// title matches, a null title matching any. The returned source id lets the caller
			// remove it.
			return GLib.Timeout.Add((uint)ms, delegate {
				foreach (Gtk.Window w in Gtk.Window.ListToplevels())
					if (type.IsInstanceOfType(w) && w.Visible && (title == null || w.Title == title)) action(w);
				return false;
			});
		}

		[Fact]
		public void machineManagerBeforeAnyMachineIsLoadedSavesTypedCodeAsANewFileAndLoadsADoubleClickedMachine()
		{
			MachineTests.withTemplates();
			MachineManager manager = new MachineManager();
			manager.initialise();
			TextBuffer code = (TextBuffer)field(typeof(MachineManager), manager, "textbuffer");

			// Delete with no machine selected deletes nothing
			call(typeof(MachineManager), manager, "delete_Clicked", null, EventArgs.Empty);
			Assert.Equal(2, App.machines.getMachineCatalogue().Count);

			// Text typed while no machine is loaded; Save writes the buffer verbatim to the chosen
			// path as a new file.
			code.Text = "// typed before any machine was loaded";
			gui.saveFileChoice = Path.Combine(home, "typed.machine");
			call(typeof(MachineManager), manager, "save_Clicked", null, EventArgs.Empty);
			Assert.Equal("// typed before any machine was loaded", File.ReadAllText(gui.saveFileChoice));

			code.Text = "// typed again";
			TreeView list = (TreeView)field(typeof(MachineManager), manager, "machineListWidget");
			// Activating the first row is what a double-click does; it loads that machine's file
			// into the buffer, replacing the typed text.
			list.ActivateRow(new TreePath("0"), list.Columns[0]);
			Assert.Equal(File.ReadAllText(((MachineDefinition)App.machines.getMachineCatalogue()[0]).machineFilename), code.Text);
		}

		[Fact]
		public void closingTheSavePromptWithEscapeKeepsTheWork()
		{
			// Marking the composition changed makes checkSaveFile show its prompt.
			App.shortcuts.setCompositionChanged(true);
			string title = "Do you want to save your work?";
			// Escape at 300 ms; the second timeout, at 5 seconds, answers No, so a dialog that
			// ignores Escape cannot leave the test blocked.
			uint escape = atWindow(300, typeof(Gtk.Dialog), title, w => gdk_test_simulate_key(w.GdkWindow.Handle, -1, -1, (uint)Gdk.Key.Escape, 0, KEY_PRESS));
			uint giveUp = atWindow(5000, typeof(Gtk.Dialog), title, w => ((Gtk.Dialog)w).Respond(ResponseType.No));
			// Blocks in the dialog's loop until it is answered; the result must say the user chose
			// to keep working.
			bool cancelled = new GtkGUI().checkSaveFile(" Press cancel to keep working on the current file.");
			// Removing both sources drops any timeout that has not fired, so none can act on
			// windows of a later test.
			GLib.Source.Remove(escape);
			GLib.Source.Remove(giveUp);
			Assert.True(cancelled);
		}

		[Fact]
		public void aClickOnTheScrollArrowOfALongContextMenuRunsNoItem()
		{
			// ContextMenuItem is found by its full name and built with Activator from a label and
			// a handler.
			Type itemType = typeof(ContextMenu).Assembly.GetType("Wavelet_Tracker.ContextMenuItem");
			ArrayList items = new ArrayList();
			int ran = -1;
			// Twelve items are more than the menu shows, so it scrolls; each handler stores its
			// own index, copied into n so every closure keeps a separate value.
			for (int i = 0; i < 12; i++) {
				int n = i;
				items.Add(Activator.CreateInstance(itemType, "Item " + i, new EventHandler(delegate { ran = n; })));
			}
			bool closed = false;
			// the down arrow fills the row under the eighth item shown
			uint click = atWindow(300, typeof(ContextMenu), null, w => {
				w.Destroyed += delegate { closed = true; };
				// (75, 205) in the menu window's coordinates; had the press activated an item, ran
				// would hold its index and the menu would be destroyed, setting closed.
				gdk_test_simulate_button(w.GdkWindow.Handle, 75, 205, 1, 0, BUTTON_PRESS);
			});
			bool openAfterClick = false;
			// At 800 ms the menu must still be open; this callback records that and destroys the
			// menu, ending its loop so the constructor returns.
			uint close = atWindow(800, typeof(ContextMenu), null, w => { openAfterClick = !closed; w.Destroy(); });
			// The constructor gets a bare button-press event from gdk_event_new and returns only
			// after the menu closes, which is why the timeouts are removed after it.
			new ContextMenu(items, null, null, new Gdk.EventButton(gdk_event_new(BUTTON_PRESS)));
			GLib.Source.Remove(click);
			GLib.Source.Remove(close);
			Assert.Equal(-1, ran);
			Assert.True(openAfterClick);
		}

		[Fact]
		public void closedMachineParameterWindowStopsUpdating()
		{
			MachineTests.withTemplates();
			App.shortcuts.insertMachine(0.1f, 0.1f, MachineTests.def("Event Based"));
			App.compositionChangedRefresh();
			MachineParameterWindow window = new MachineParameterWindow("Event Based #1");
			// The first control's label shows the volume parameter; after the window is destroyed,
			// a new value must no longer reach it.
			Label volume = ((MachineParameterControl[])field(typeof(MachineParameterWindow), window, "controls"))[0].windowLabel;
			// 300 ms lets the label take its periodic update before its text is recorded.
			runFor(300);
			string shown = volume.Text;
			window.Destroy();
			App.audio.findMachineReflection("Event Based #1").findParameter("Volume").parameterValue = 0.2f;
			runFor(300);
			Assert.Equal(shown, volume.Text);
		}

		[Fact]
		public void markersSetByControlKeyOrBelowTheLastRowLeaveTheCellsAndStayInTheTable()
		{
			PatternEditor editor = new PatternEditor();
			editor.AddColumn(ColumnFormat.HEX, 4, null);
			editor.SetRowCount(8);
			// The empty cell's value, compared after the key to show nothing was typed.
			object empty = editor.GetData(0, 0);

			// Ctrl+5 is no command: it is reported, not typed into the cell
			typeof(PatternEditor).GetField("controlDown", member).SetValue(editor, true);
			call(typeof(PatternEditor), editor, "processKey", Gdk.Key.Key_5);
			Assert.Equal(empty, editor.GetData(0, 0));
			Assert.Contains(gui.messages.ToArray(), m => ((string)m).Contains("Unknown Command: Unknown command: Key_5"));

			// the context menu opened below the last of the 8 rows
			ContextMenu.mouseY = 20 * 14;
			call(typeof(PatternEditor), editor, "setEndMarkerClicked", null, EventArgs.Empty);
			Assert.Equal(7, editor.endMarker);

			// a marker left below a shortened table is dropped, so Ctrl+E sets a new one
			editor.SetRowCount(4);
			typeof(PatternEditor).GetField("controlDown", member).SetValue(editor, true);
			call(typeof(PatternEditor), editor, "processKey", Gdk.Key.e);
			Assert.Equal(0, editor.endMarker);
		}

		[Fact]
		public void okWithLettersInANumberFieldKeepsTheDialogValues()
		{
			PatternPropertiesDialog props = new PatternPropertiesDialog("Pattern", 16, 4, 4, 2);
			((System.Windows.Forms.TextBox)field(typeof(PatternPropertiesDialog), props, "barSigEdit")).Text = "four";
			call(typeof(PatternPropertiesDialog), props, "OKButton_Click", null, EventArgs.Empty);
			Assert.True(props.wasCancelled);
			Assert.Equal(4, props.patternBarSig);

			// the configuration stores the preferences it can read and keeps the others
			string directory = (string)App.audio.getPreference("Recording Directory");
			object latency = App.audio.getPreference("Buffer Latency");
			ConfigDialog config = new ConfigDialog();
			// Each row is an object array holding the preference at index 1 and its edit control
			// at index 2; latency gets unreadable text, the directory a real path.
			foreach (object[] row in (ArrayList)field(typeof(ConfigDialog), config, "rows")) {
				string name = ((SystemPreference)row[1]).prefName;
				if (name == "Buffer Latency") ((System.Windows.Forms.Control)row[2]).Text = "two tenths";
				if (name == "Recording Directory") ((System.Windows.Forms.Control)row[2]).Text = home;
			}
			try {
				call(typeof(ConfigDialog), config, "OKButton_Click", null, EventArgs.Empty);
				Assert.Equal(home, App.audio.getPreference("Recording Directory"));
				// The unreadable latency keeps its old value while the readable directory is
				// stored.
				Assert.Equal(latency, App.audio.getPreference("Buffer Latency"));
			} finally {
				App.audio.setPreference("Recording Directory", directory);
			}
		}
	}
}
