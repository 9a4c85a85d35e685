using System;
using System.Collections;
using System.IO;
using Xunit;

// the program keeps its state in static fields: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wavelet_Tracker.Tests
{
	/// <summary>
	/// A GUI that shows nothing: it keeps the messages it is given and answers each question with <c>answer</c>.
	/// </summary>
	public class HeadlessGUI : GUIBase
	{
		/// <summary>
		/// Tests set this before an action that asks, to pick Yes or No.
		/// </summary>
		public bool answer = true;
		public ArrayList messages = new ArrayList();
		public int startMarker = -1, endMarker = -1;
		public string saveFileChoice = null;

		public override bool initialise() { return true; }
		public override void runGUI() { }
		public override bool isVisible() { return false; }
		public override void invokeClose() { }
		/// <summary>
		/// False means not cancelled, so New, Open and Close go ahead without asking.
		/// </summary>
		public override bool checkSaveFile(string cancelStr) { return false; }
		public override void doConfig() { }
		public override void showMessage(string message, string caption) { messages.Add(caption + ": " + message); }
		public override bool showQuestion(string message, string caption) { messages.Add(caption + "? " + message); return answer; }
		public override float recommendedFontSize() { return 9; }
		public override void arrangementEditorRebuild() { }
		public override void arrangementEditorRefresh() { }
		public override void patternEditorRebuild() { }
		public override void patternEditorRefresh() { }
		public override void sampleEditorRebuild() { }
		public override void wiringEditorRebuild() { }
		public override void openMachineWindow(string machineName) { }
		public override void machineWindowClosing(object machineWindow) { }
		public override int getStartMarker() { return startMarker; }
		public override int getEndMarker() { return endMarker; }
		public override string chooseSaveFile(string filter, string initialDir) { return saveFileChoice; }
		public override object getWindowHandle() { return null; }
	}

	public class HeadlessFactory : SubsystemFactory
	{
		public override GUIBase createGUI() { return new HeadlessGUI(); }
	}

	/// <summary>
	/// Starts the program as Entry does, with a headless GUI and its own config and home folders,
	/// and stops its threads afterwards.
	/// </summary>
	public abstract class AppTest : IDisposable
	{
		/// <summary>
		/// Named by process id, so two test runs at once never share config, songs or recordings.
		/// </summary>
		public static readonly string home = Path.Combine(Path.GetTempPath(), "violet-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
		protected HeadlessGUI gui;

		static AppTest()
		{
			// Runs before any test starts the program, so it finds these HOME and config folders,
			// never the user's own.
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
			// each start leaves an autosave thread that ends within a second of App.isRunning going false; unloading
			// the tests aborts the ones still running, and each shows the crash dialog, which on a display hangs or crashes
			AppDomain.CurrentDomain.DomainUnload += delegate { App.isRunning = false; System.Threading.Thread.Sleep(1500); };
		}

		protected AppTest()
		{
			// Must be set before start, which asks the factory for the GUI; the cast below holds
			// only because this factory makes a HeadlessGUI.
			App.factory = new HeadlessFactory();
			App.start();
			gui = (HeadlessGUI)App.window;
		}

		public virtual void Dispose()
		{
			// Lets this start's autosave thread end; the next test starts the program again on the
			// same static fields.
			App.isRunning = false;
			App.audio.shutdown();
		}
	}
}
