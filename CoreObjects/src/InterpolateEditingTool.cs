/// <summary>
/// A tool that fills the rows between the selection's first and last value of each
/// pattern track with values on the straight line between them.
/// </summary>
using System.Collections;

namespace Wavelet_Tracker {
    public class InterpolateEditingTool : EditingTool {

        public InterpolateEditingTool()
            : base("i") {
        }

        public override void run(int selStartX, int selStartY, int selEndX, int selEndY, EditingTrack[] editTracks) {
            // Arrangement edits are skipped. Every column from selStartX to selEndX must index
            // into editTracks.
            if (editTracks.Length < 1 || editTracks[0].patternDef.name.Equals("Arrangement")) return;
            for (int x = selStartX; x <= selEndX; x++) {
                ArrayList nodes = App.shortcuts.getTrackData(editTracks[x].trackRoot, editTracks[x].trackTarget.parameterName);
                CompositionNode startNode = null, endNode = null;
                foreach (CompositionNode node in nodes) {
                    // int.Equals(object) is true only for a boxed int of the same value, so a
                    // missing or differently typed Index never matches.
                    if (selStartY.Equals(node.getAttribute("Index"))) startNode = node;
                    if (selEndY.Equals(node.getAttribute("Index"))) endNode = node;
                }
                if (startNode == null || endNode == null) continue;
                object startVal = startNode.getAttribute("Value");
                // Boolean values cannot be interpolated, so the track is left as is.
                if (startVal is bool) continue;
                double start = System.Convert.ToDouble(startVal);
                // Change per row. Example: 10 at row 0 and 20 at row 4 gives a slope of 2.5. Rows
                // 1 to 3 get 12.5, 15 and 17.5, which an integer track stores as 12, 15 and 18,
                // because Math.Round rounds ties to even.
                double slope = (System.Convert.ToDouble(endNode.getAttribute("Value")) - start) / (selEndY - selStartY);
                for (int y = selStartY + 1; y < selEndY; y++) {
                    // The copy keeps every other attribute of the start command. The two endpoint
                    // rows themselves are never rewritten.
                    CompositionNode addMe = startNode.copy();
                    addMe.setAttribute("Index", y);
                    double val = start + (y - selStartY) * slope;
                    if (startVal is float) addMe.setAttribute("Value", (float)val);
                    else addMe.setAttribute("Value", (int)System.Math.Round(val));
                    App.shortcuts.setPatternCommand(editTracks[x].patternDef, editTracks[x].trackRoot, addMe);
                }
            }
        }
    }
}
