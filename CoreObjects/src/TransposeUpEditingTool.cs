/// <summary>
/// A tool that raises each selected pattern value (a note, a number) by one.
/// </summary>
using System.Collections;

namespace Wavelet_Tracker {
    public class TransposeUpEditingTool : EditingTool {

        private int step;

        public TransposeUpEditingTool()
            : this("Add", 1) {
        }

        protected TransposeUpEditingTool(string key, int step)
            : base(key) {
            this.step = step;
        }

        public override void run(int selStartX, int selStartY, int selEndX, int selEndY, EditingTrack[] editTracks) {
            // The arrangement's pattern-name columns are never changed.
            if (editTracks.Length < 1 || editTracks[0].patternDef.name.Equals("Arrangement")) return;
            // x indexes editTracks directly, so selStartX..selEndX must lie inside it.
            for (int x = selStartX; x <= selEndX; x++) {
                ArrayList nodes = App.shortcuts.getTrackData(editTracks[x].trackRoot, editTracks[x].trackTarget.parameterName);
                foreach (CompositionNode node in nodes) {
                    object index = node.getAttribute("Index");
                    if (index == null || (int)index < selStartY || (int)index > selEndY) continue;
                    object val = node.getAttribute("Value");
                    // Floats move by step/9999 (about 0.0001) and ints by step. A change that
                    // would go below zero is skipped, so 0 stays 0.
                    if (val is float && (float)val + step / 9999f >= 0) node.setAttribute("Value", (float)val + step / 9999f);
                    else if (val is int && (int)val + step >= 0) node.setAttribute("Value", (int)val + step);
                }
            }
        }
    }
}
