/// <summary>
/// A tool that copies the selected data into copiedData: a cut whose data is put straight back.
/// </summary>
using System.Collections;

namespace Wavelet_Tracker {
    public class CopyEditingTool : CutEditingTool {

        public static ArrayList copiedData;

        public CopyEditingTool() {
            toolKey = "c";
        }

        public override void run(int selStartX, int selStartY, int selEndX, int selEndY, EditingTrack[] editTracks) {
            // The cut fills copiedData before the paste runs at the same corner, so the data
            // returns where it was taken.
            base.run(selStartX, selStartY, selEndX, selEndY, editTracks);
            new PasteEditingTool().run(selStartX, selStartY, selEndX, selEndY, editTracks);
        }
    }
}
