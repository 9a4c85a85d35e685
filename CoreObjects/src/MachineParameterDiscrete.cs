/// <summary>
/// A machine parameter that holds discrete ints.
/// </summary>
using System;

namespace Wavelet_Tracker {
    public class MachineParameterDiscrete : MachineParameter {

		int max;

		public MachineParameterDiscrete(string name, int groupID, int defVal, int maxVal) : base(name, groupID, ParameterType.Discrete, defVal) {
			max = maxVal;
		}

		/// <summary>
		/// Get the maximum allowed value for this parameter.
		/// </summary>
		/// <returns></returns>
		public int maxVal() {
			return max;
		}

		/// <summary>
		/// Convert de current state of this parameter into a readable, GUI-friendly string.
		/// </summary>
		/// <returns></returns>
		public override string paramStr() {
			return "" + parameterValue;
		}

		/// <summary>
		/// Change the value of this parameter to the newValue (passed in a PMC) no matter what it already is.
		/// </summary>
		/// <param name="newValue"></param>
		public override void doParameterChangeImpl(MachineParameterChange mpc) {
			try {
				// The cast works only for a boxed int. Any other type throws and is swallowed, so
				// the previous value stays.
				parameterValue = (int)mpc.newValue;
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Interpret a pattern command based on a CompositionNode and return a valid MachineParameterChange object.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		public override MachineParameterChange interpretCommand(CompositionNode command, string trackName, PlayingPattern playingPatt) {
			// The Value attribute is passed on uncast. The int conversion happens later, in
			// doParameterChangeImpl.
			return new MachineParameterChange(this, command.getAttribute("Value"), trackName, playingPatt);
		}

		/// <summary>
		/// Load system preferences from a Composition.
		/// </summary>
		/// <param name="node"></param>
		public override void fromCompositionNode(CompositionNode node) {
			try {
				if (node.getAttribute("Value") != null) {
					// parameterNode is set before the cast, so a non-int Value still replaces the
					// stored node while the value stays unchanged.
					parameterNode = node;
					parameterValue = (int)node.getAttribute("Value");
				} else {
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Convert this preference object to a Composition.
		/// </summary>
		/// <returns></returns>
		public override CompositionNode toCompositionNode() {
			CompositionNode node = new CompositionNode("Parameter");
			node.setAttribute("Name", parameterName);
			node.setAttribute("Type", parameterType);
			node.setAttribute("Value", parameterValue);
			// The newly built node becomes the stored node, as fromCompositionNode does on load.
			parameterNode = node;
			return node;
		}

	}
}
