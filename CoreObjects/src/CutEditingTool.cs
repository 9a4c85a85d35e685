/// <summary>
/// A tool that pulls selected data out of the composition 
/// and stores it in the static CopyEditingTool.copiedData variable.
/// </summary>
using System;
using System.Collections;

namespace Wavelet_Tracker {
    /// <summary>
    /// Cuts a rectangular selection out of the composition. For each selected column it moves the
    /// nodes whose Index falls in the selected rows out of their track root and into
    /// CopyEditingTool.copiedData. Each moved node keeps its position relative to the top-left
    /// corner of the selection.
    /// </summary>
    public class CutEditingTool : EditingTool {

        /// <summary>
        /// The key "x" is passed to the base class as toolKey.
        /// </summary>
        public CutEditingTool()
            : base("x") {
        }

		public override void run(int selStartX, int selStartY, int selEndX, int selEndY, EditingTrack[] editTracks) {

            // The clipboard is replaced before the empty-track check, so a run with no tracks
            // still clears any earlier copied data.
            CopyEditingTool.copiedData = new ArrayList();

			// Only the first track's pattern definition decides the branch, so every selected
			// track is treated as arrangement data or every one as pattern data.
			if (editTracks.Length < 1) return;

			// Look at the root node to check if the track is automation or pattern-based.
			if (editTracks[0].patternDef.name.Equals("Arrangement")) {

				// Arrangement data.
				for (int x=selStartX; x<=selEndX; x++) {

					// x indexes editTracks directly, so selStartX through selEndX must be valid
					// indices into the array.
					string machineName = editTracks[x].trackTarget.parameterName;
                    string trackName = editTracks[x].trackName;

                    // Add all nodes to the CopyEditingTool.copiedData array.
                    ArrayList newCopiedData = new ArrayList();

                    // Are we dealing with arrangement data, or pattern (machine) data?
                    if (trackName.Equals("Tempo TPDB")) {
                        // The two tempo tracks take their root and cues from dedicated shortcuts
                        // instead of the machine and track lookup.
                        CompositionNode root = App.shortcuts.getTempoTPDBTrackRoot();
                        ArrayList cues = App.shortcuts.getTempoTPDBTrack();
                        for (int i = 0; i < cues.Count; i++) {
                            CompositionNode node = (CompositionNode)cues[i];
                            int index = (int)node.getAttribute("Index");
                            // The row range is inclusive at both ends.
                            if (index >= selStartY && index <= selEndY) {
                                // Offsets are relative to the selection. For example, with
                                // selStartX 2 and selStartY 8, a node in column 3 at Index 10 is
                                // stored as (1, 2).
                                newCopiedData.Add(new CopiedNode(x - selStartX, index - selStartY, node, editTracks[x]));
                                // The node is detached from the composition after being recorded,
                                // which is what makes this a cut rather than a copy.
                                root.removeChild(node);
                            }
                        }

                        } else if (trackName.Equals("Tempo BPDM")) {
                            CompositionNode root = App.shortcuts.getTempoBPDMTrackRoot();
                            ArrayList cues = App.shortcuts.getTempoBPDMTrack();
                            for (int i = 0; i < cues.Count; i++) {
                                CompositionNode node = (CompositionNode)cues[i];
                                int index = (int)node.getAttribute("Index");
                                if (index >= selStartY && index <= selEndY) {
                                    newCopiedData.Add(new CopiedNode(x - selStartX, index - selStartY, node, editTracks[x]));
                                    // Same move as the TPDB branch, but applied to the BPDM tempo
                                    // track's root.
                                    root.removeChild(node);
                                }
                            }
                    } else {
                        // Other arrangement tracks are looked up by machine name and track name.
                        CompositionNode root = App.shortcuts.getArrangementTrackRoot(machineName, trackName);
                        ArrayList cues = App.shortcuts.getArrangementTrackCues(machineName, trackName);
                        for (int i = 0; i < cues.Count; i++) {
                            CompositionNode node = (CompositionNode)cues[i];
                            int index = (int)node.getAttribute("Index");
                            if (index >= selStartY && index <= selEndY) {
                                newCopiedData.Add(new CopiedNode(x - selStartX, index - selStartY, node, editTracks[x]));
                                root.removeChild(node);
                            }
                        }
                    }

                    // Each column's nodes are collected first and then appended in column order.
                    CopyEditingTool.copiedData.AddRange(newCopiedData);
				}
            }
            else {
                // Pattern data.
                for (int x=selStartX; x<=selEndX; x++) {

                    string paramName = editTracks[x].trackTarget.parameterName;

                    // Add all nodes to the CopyEditingTool.copiedData array.
                    ArrayList newCopiedData = new ArrayList();
                    // Pattern notes come from the edit track's own trackRoot, filtered by
                    // parameter name.
                    ArrayList notes = App.shortcuts.getTrackData(editTracks[x].trackRoot, paramName);

                    for (int i = 0; i < notes.Count; i++) {
                        CompositionNode node = (CompositionNode)notes[i];

                        // Notes without an Index attribute are skipped and stay in the track.
                        if (node.getAttribute("Index") != null) {
                            int index = (int)node.getAttribute("Index");

                            if (index >= selStartY && index <= selEndY) {
                                newCopiedData.Add(new CopiedNode(x - selStartX, index - selStartY, node, editTracks[x]));
                                // Removal uses the edit track's trackRoot, the same root the notes
                                // were read from.
                                editTracks[x].trackRoot.removeChild(node);
                            }
                        }
                    }

                    CopyEditingTool.copiedData.AddRange(newCopiedData);
                }
            }
        }
	}
}
