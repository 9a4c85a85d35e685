/*
 * Declares the interface the backend drives the user interface through, on top of a Subsystem
 * registered as "GUI". Concrete front ends supply the abstract dialogs, editor rebuild and refresh
 * hooks, marker queries and window handle, while the public fields carry playback status values
 * for display.
 */
namespace Wavelet_Tracker {
	/// <summary>
	/// Base for the front end subsystem. Declares the calls the backend makes into the user interface.
	/// </summary>
	public abstract class GUIBase: Subsystem {

		public int tickPlaying;
		public float volValue;

		public abstract void runGUI();
		public abstract bool isVisible();
		public abstract void invokeClose();
		public abstract bool checkSaveFile(string cancelStr);
		public abstract void doConfig();
		public abstract void showMessage(string message, string caption);
		public abstract bool showQuestion(string message, string caption);
		public abstract float recommendedFontSize();
		public abstract void arrangementEditorRebuild();
		public abstract void arrangementEditorRefresh();
		public abstract void patternEditorRebuild();
		public abstract void patternEditorRefresh();
		public abstract void sampleEditorRebuild();
		public abstract void wiringEditorRebuild();
		public abstract void openMachineWindow(string machineName);
		public abstract void machineWindowClosing(object machineWindow);
		public abstract int getStartMarker();
		public abstract int getEndMarker();
		public abstract string chooseSaveFile(string filter, string initialDir);
		public abstract object getWindowHandle();

		/// <summary>
		/// Both times start at -1 until values are assigned.
		/// </summary>
		public long playTime = -1;
		public long totalTime = -1;
		/// <summary>
		/// Holds four entries, the same count as the four buffer indices the renderer stamps on
		/// each work buffer.
		/// </summary>
		public int[] buffValue = new int[4];
		public string statusString = "";
		public string nameString = "";

		public GUIBase(): base("GUI") {}

		/// <summary>
		/// Rebuilds all four editors in a fixed order: arrangement, pattern, wiring, then sample.
		/// </summary>
		internal void rebuildAll() {
			arrangementEditorRebuild();
			patternEditorRebuild();
			wiringEditorRebuild();
			sampleEditorRebuild();
		}
	}
}
