/*
 * Turns the composition's wiring into live objects: each machine node gets a plug-in instance from
 * App.machines, matched on type, author, version and CRC, with its name, master and mute flags and
 * saved parameter values; each wire node becomes a default wire from App.machines joined to one
 * output jack and one input jack, both looked up by name. Machines are built before wires because
 * wires find their ends by machine name. AudioSubsystem.rebuild makes a new reflection each time
 * the composition changes.
 */
using System.Collections;

namespace Wavelet_Tracker
{
	/// <summary>
	/// The live machines and wires of the composition's wiring, in the composition's order.
	/// </summary>
	public class AudioPathReflection
	{
		private ArrayList machines = new ArrayList();
		private ArrayList wires = new ArrayList();

		public AudioPathReflection()
		{
			foreach (CompositionNode machineNode in App.shortcuts.getMachines())
			{
				CompositionNode def = machineNode.getChild("Machine Definition");
				MachineBase instance = App.machines.getMachineInstance((string)def.getAttribute("Machine Type"),
					(string)def.getAttribute("Machine Author"), (int)def.getAttribute("Machine Version"), (string)def.getAttribute("Machine CRC"));
				MachinePlaybackBase machine = instance as MachinePlaybackBase;
				// An instance that is not a playback machine is swapped for a MissingMachine,
				// which keeps its type, author, version, name and match error.
				if (machine == null) machine = new MissingMachine(instance);
				machine.machineName = (string)machineNode.getAttribute("Machine Name");
				machine.isMaster = (bool)machineNode.getAttribute("Master");
				machine.isMuted = (bool)machineNode.getAttribute("Muted");
				CompositionNode paramRoot = machineNode.getChild("Parameters");
				if (paramRoot != null)
				{
					foreach (CompositionNode paramNode in paramRoot.getChildren())
					{
						MachineParameter param = machine.findParameter((string)paramNode.getAttribute("Name"));
						// Saved values for parameters the machine does not declare are skipped.
						if (param == null) continue;
						param.fromCompositionNode(paramNode);
						param.parameterNode = paramNode;
					}
				}
				machines.Add(machine);
			}

			foreach (CompositionNode wireNode in App.shortcuts.getWires())
			{
				MachinePlaybackBase from = findMachine((string)wireNode.getAttribute("From Machine"));
				MachinePlaybackBase to = findMachine((string)wireNode.getAttribute("To Machine"));
				// A wire naming a machine that was not built is dropped.
				if (from == null || to == null) continue;
				MachineConnection output = findConnection(from.outputs, (string)wireNode.getAttribute("From Jack"));
				MachineConnection input = findConnection(to.inputs, (string)wireNode.getAttribute("To Jack"));
				// A wire is also dropped when either jack name is not on its machine.
				if (output == null || input == null) continue;
				MachineParameterisedBase wire = (MachineParameterisedBase)App.machines.getDefaultWire();
				wire.fromMachine = from;
				wire.toMachine = to;
				wire.outputs = new MachineConnection[] { output };
				wire.inputs = new MachineConnection[] { input };
				wires.Add(wire);
			}
		}

		public ArrayList getMachineReflections() { return machines; }
		public ArrayList getMachineConnectors() { return wires; }

		/// <returns>The live machine of that name, or null.</returns>
		public MachinePlaybackBase findMachine(string name)
		{
			foreach (MachinePlaybackBase machine in machines)
			{
				// If two machines share a name, the first in composition order wins.
				if (machine.machineName.Equals(name)) return machine;
			}
			return null;
		}

		private static MachineConnection findConnection(MachineConnection[] connections, string name)
		{
			foreach (MachineConnection c in connections)
			{
				if (c.name.Equals(name)) return c;
			}
			return null;
		}

		/// <summary>
		/// Stands for a machine whose plug-in the catalogue has not got: silent, no parameters or jacks, and the match error.
		/// </summary>
		private class MissingMachine : MachinePlaybackBase
		{
			public MissingMachine(MachineBase dummy) : base(dummy.machineType, dummy.machineAuthor, dummy.machineVersion, dummy.machineName)
			{
				// isExactMatch is false so the machine is treated as unmatched.
				isExactMatch = false;
				matchErrorString = dummy.matchErrorString;
			}
			protected override void endProductionImpl(long interval) {}
			protected override void endSeekImpl(long seekTime) {}
			protected override void endSetupParametersImpl() {}
			protected override void endTickImpl(ArrayList parameterChanges) {}
			protected override void endSetupInputOutputImpl() {}
			public override string toShortString() { return "Missing machine (" + machineName + ")"; }
		}
	}
}
