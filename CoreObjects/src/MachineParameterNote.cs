/*
 * Models a machine parameter whose value is a NoteEvent entered from the keyboard. Pattern
 * commands become NoteEvents through interpretCommand, are applied through doParameterChangeImpl,
 * and shown through paramStr.
 */
using System;

namespace Wavelet_Tracker {
	public class MachineParameterNote: MachineParameter {

		public MachineParameterNote(string name, int groupID): base(name, groupID, ParameterType.Keyboard, null) {}

		public override string paramStr() {
			// An unset parameter shows as an empty string.
			if (parameterValue == null) return "";
			else return ((NoteEvent) parameterValue).ToString();
		}

		public override void doParameterChangeImpl(MachineParameterChange mpc) {
			try {
				// If the new value is not a NoteEvent, the cast throws and is swallowed, so the
				// previous note stays in place.
				parameterValue = (NoteEvent) mpc.newValue;
			} catch (Exception) {
				//ignoring
			}
		}

		public override MachineParameterChange interpretCommand(CompositionNode command, string trackName, PlayingPattern playingPatt) {
			// The note takes its pitch from the command's "Value" attribute and its finetune from
			// "Note Finetune", with a start time of 0.
			NoteEvent note = new NoteEvent(0L, "Semitone Scale", (int) command.getAttribute("Value"), (int) command.getAttribute("Note Finetune"));
			return new MachineParameterChange(this, note, trackName, playingPatt);
		}

		public override void fromCompositionNode(CompositionNode node) {}

		public override CompositionNode toCompositionNode() {
			CompositionNode output = new CompositionNode("Parameter");
			output.setAttribute("Name", parameterName);
			output.setAttribute("Type", parameterType);
			// The node just built is also kept in parameterNode.
			parameterNode = output;
			return output;
		}

	}
}
