using System;
using System.IO;

namespace Wavelet_Tracker
{
	/// <summary>
	/// The program: holds its subsystems, starts them, and does the jobs on whole compositions.
	/// </summary>
	public static class App
	{
		public static GUIBase window;
		public static Composition composition;
		public static CompositionShortcuts shortcuts;
		public static AudioSubsystem audio;
		public static SampleHandler samples;
		public static MachineCatalogue machines;
		public static SubsystemFactory factory;

		/// <summary>The folder of the running program, ending with a separator.</summary>
		public static string applicationDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		public static bool isRunning = false;
		public static bool configurationFailure = false;
		public static string openingFileFromExplorer = null;

		/// <summary>
		/// Starts the program and runs the GUI until it closes.
		/// </summary>
		public static void _Main() {
			start();
			try {
				window.runGUI();
			} finally {
				// Must be cleared before shutdown, which joins threads that loop while isRunning
				// is true.
				isRunning = false;
				audio.shutdown();
			}
		}

		/// <summary>
		/// Creates the subsystems, loads their preferences, initialises them and loads the default composition.
		/// </summary>
		public static void start() {
			isRunning = true;
			composition = new Composition();
			shortcuts = new CompositionShortcuts(composition);
			machines = new MachineCatalogue();
			audio = new AudioSubsystem();
			samples = new SampleHandler();
			// factory must be set before start. The window is created before any subsystem
			// initialises, because audio initialisation reports errors through it.
			window = factory.createGUI();

			Subsystem[] subsystems = new Subsystem[] { composition, machines, audio, window };
			// Every subsystem loads its preferences before any is initialised.
			foreach (Subsystem s in subsystems) s.loadPreferences();
			foreach (Subsystem s in subsystems) s.initialise();

			// Comes after initialise, because the refresh rebuilds the audio engine and the
			// editors.
			newFile();
		}

		/// <returns>The folder of the program's data files, ending with a separator.</returns>
		public static string getSystemDirectory() {
			return applicationDirectory + "system" + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Rebuilds the live machines and the work order from the composition, then the editors.
		/// </summary>
		public static void compositionChangedRefresh() {
			audio.rebuild();
			if (window != null && window.isVisible()) window.rebuildAll();
		}

		/// <summary>
		/// Saves the composition; a null folder or file keeps the current one.
		/// </summary>
		public static void saveFile(string dir, string file, bool isAutoSave) {
			if (dir != null) composition.compositionPath = dir;
			if (file != null) composition.compositionFilename = file;
			composition.serialise(isAutoSave);
		}

		/// <summary>
		/// Replaces the composition with the one in the file and rebuilds everything; a file that can't be read is reported.
		/// </summary>
		public static void loadFile(string fullPath) {
			string[] parts = decomposePath(fullPath);
			try {
				composition.deserialise(parts[0], parts[1]);
			} catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
				window.showMessage("Unable to open '" + fullPath + "':\r\n\r\n" + e.Message, "Error!");
				return;
			}
			window.nameString = shortcuts.getCompositionName();
			compositionChangedRefresh();
		}

		/// <summary>
		/// Replaces the composition with the default one (system/default.wtm) as "Untitled N.wtm".
		/// </summary>
		public static void newFile() {
			composition.loadDefault();
			window.nameString = shortcuts.getCompositionName();
			compositionChangedRefresh();
		}

		/// <returns>The folder (ending with a separator) and the file name of a path.</returns>
		public static string[] decomposePath(string path) {
			return new string[] { Path.GetDirectoryName(path) + Path.DirectorySeparatorChar, Path.GetFileName(path) };
		}

		/// <returns>A time in nanoseconds as m:ss.cc</returns>
		public static string timeStr(long ns) {
			if (ns < 0) ns = 0;
			// 10,000,000 ns is one hundredth of a second. For example, 83,450,000,000 ns is 8345
			// cs, shown as 1:23.45.
			long cs = ns / 10000000L;
			return (cs / 6000) + ":" + ((cs / 100) % 60).ToString("00") + "." + (cs % 100).ToString("00");
		}

		/// <returns>The value to three significant figures.</returns>
		public static string sigFigs(float val) {
			// The invariant culture always gives '.' as the decimal point. For example, 0.012345
			// gives "0.0123".
			return val.ToString("G3", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
