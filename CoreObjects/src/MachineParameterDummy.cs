using System;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Placeholder parameter that holds no value.
	/// </summary>
	public class MachineParameterDummy : MachineParameter
	{
		public MachineParameterDummy(string name, ParameterType type) : base(name, 0, type, 0) {}

		public override string paramStr() {
			return "[DUMMY]";
		}

		public override void doParameterChangeImpl(MachineParameterChange mpc) {}

		/// <summary>
		/// Still wraps the command's Value attribute in a change so callers get one, though
		/// applying that change does nothing.
		/// </summary>
		public override MachineParameterChange interpretCommand(CompositionNode command, string trackName, PlayingPattern playingPatt) {
			return new MachineParameterChange(this, command.getAttribute("Value"), trackName, playingPatt);
		}

		public override void fromCompositionNode(CompositionNode node) {
			Console.WriteLine("Why are you restoring a dummy parameter?");
		}

		/// <summary>
		/// Returns null, so no node is produced for this parameter.
		/// </summary>
		public override CompositionNode toCompositionNode() {
			Console.WriteLine("Why are you storing a dummy parameter?");
			return null;
		}
	}
}
