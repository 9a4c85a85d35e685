using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>
	/// SKELETON: live machines and wires built from the composition's wiring.
	/// </summary>
	public class AudioPathReflection
	{
		private ArrayList machines = new ArrayList();
		private ArrayList wires = new ArrayList();
		public ArrayList getMachineReflections() { return machines; }
		public ArrayList getMachineConnectors() { return wires; }
		public MachinePlaybackBase findMachine(string name) { return null; }
	}
}
