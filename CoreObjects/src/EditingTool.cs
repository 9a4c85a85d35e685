/// <summary>
/// An EditingTool is a way of getting data from an actual interface
/// and converting it into Editing Commands (BasicCellCommands.)
/// 
/// Use a tool by sending the the selected EditingTracks and the co-ordinates of the selection.
/// </summary>

namespace Wavelet_Tracker {
	/// <summary>
	/// Subclasses turn a selection rectangle over the given tracks into edits.
	/// </summary>
	public abstract class EditingTool {
		public string toolKey;
		public abstract void run(int selStartX, int selStartY, int selEndX, int selEndY, EditingTrack[] editTracks);
        /// <summary>
        /// The key is stored as given, with no check for null or duplicates.
        /// </summary>
        public EditingTool(string key) {
            toolKey = key;
        }
	}
}
