/*
 * Pastes the nodes held by CopyEditingTool into the tracks under the current selection. Each
 * copied node is moved by the selection's start column and row and sent either to arrangement or
 * tempo tracks, or to the pattern's command list.
 */
using System;
using System.Windows.Forms;

namespace Wavelet_Tracker {
	public class PasteEditingTool: EditingTool {
		public PasteEditingTool(): base("v") {}
		public override void run(int selStartX, int selStartY, int selEndX, int selEndY, EditingTrack[] editTracks) {
			// Does nothing when there is no copied data or no target track.
			if (CopyEditingTool.copiedData == null || CopyEditingTool.copiedData.Count < 1) return;
			if (editTracks.Length < 1) return;
			// The first track's pattern name decides whether this is the arrangement or a normal
			// pattern.
			if (editTracks[0].patternDef.name.Equals("Arrangement")) {
				foreach (object o in CopyEditingTool.copiedData) {
					// Make sure we are in the correct region for the paste
					CopiedNode cn = (CopiedNode) o;
					// The column offset is relative to the selection start. For example, xLoc 1
					// pasted at column 2 targets track 3, and nodes that fall past the last track
					// are skipped.
					int xOff = cn.xLoc + selStartX;
					if (xOff >= editTracks.Length) continue;
					EditingTrack target = editTracks[xOff];
					CompositionNode toPaste = cn.data.copy();
					// The row is also moved, so the pasted node's Index becomes its copied row
					// plus the selection's starting row.
					toPaste.setAttribute("Index", cn.yLoc + selStartY);
					// In the arrangement, a node is pasted only into a track with the same
					// parameter name as the one it was copied from. Tempo nodes go to the tempo
					// roots and others become track cues.
					if (target.trackTarget.parameterName.Equals(cn.origin.trackTarget.parameterName)) { // same type
						if (target.trackTarget.parameterName.Equals("Tempo BPDM")) {
							CompositionNode tempoTrack = App.shortcuts.getTempoBPDMTrackRoot();
							tempoTrack.addChild(toPaste);
						} else if (target.trackTarget.parameterName.Equals("Tempo TPDB")) {
							CompositionNode tempoTrack = App.shortcuts.getTempoTPDBTrackRoot();
							tempoTrack.addChild(toPaste);
						} else {
							App.shortcuts.setArrangementTrackCue(target.trackTarget.parameterName, target.trackName, toPaste);
						}
					}
					
				}
			} else {
				foreach (object o in CopyEditingTool.copiedData) {
					// Make sure we are in the correct region for the paste
					CopiedNode cn = (CopiedNode) o;
					int xOff = cn.xLoc + selStartX;
					if (xOff >= editTracks.Length) continue;
					EditingTrack target = editTracks[xOff];
					CompositionNode toPaste = cn.data.copy();
					toPaste.setAttribute("Index", cn.yLoc + selStartY);
					// In a pattern, every node that lands inside the track range is pasted,
					// whatever its source track.
					App.shortcuts.setPatternCommand(target.patternDef, target.trackRoot, toPaste);
				}
			}
		}
	}
}
