/*
 * A boolean parameter that shows its state as a three-character label and is read from and written
 * to a composition node with Name, Type and Value attributes.
 */
using System;

namespace Wavelet_Tracker
{
	/// <summary>
	/// An on/off machine parameter.
	/// </summary>
	public class MachineParameterSwitch : MachineParameter
	{
		public MachineParameterSwitch(string name, int groupID, bool val)
            : base(name, groupID, ParameterType.Switch, val) {
			// A missing start value becomes the integer 0, which does not equal true, so the label
			// reads OFF.
			if (parameterValue == null) parameterValue = 0;
		}

		public override string paramStr() {
			if (parameterValue == null) return "   ";
			else if (parameterValue.Equals(true)) return " ON";
			return "OFF";
		}

		/// <summary>
		/// A new value that is not a bool is ignored and the old value stays.
		/// </summary>
		public override void doParameterChangeImpl(MachineParameterChange mpc) {
			try {
				parameterValue = (bool)mpc.newValue;
			} catch (Exception) {}
		}

		public override MachineParameterChange interpretCommand(CompositionNode command, string trackName, PlayingPattern playingPatt) {
			return new MachineParameterChange(this, command.getAttribute("Value"), trackName, playingPatt);
		}

		public override void fromCompositionNode(CompositionNode node) {
			try {
				if (node.getAttribute("Value") != null) {
						// The node is stored before the cast, so a Value that is not a bool leaves
						// the node kept but the value unchanged.
						parameterNode = node;
						parameterValue = (bool)node.getAttribute("Value");
				}
			} catch (Exception) {}
		}

		public override CompositionNode toCompositionNode() {
			CompositionNode param = new CompositionNode("Parameter");
			param.setAttribute("Name", parameterName);
			param.setAttribute("Type", parameterType);
			param.setAttribute("Value", parameterValue);
			parameterNode = param;
			return param;
		}
	}
}
