/*
 * Checks that machine plug-ins compile from .machine source files, that compiled machines turn
 * parameter changes and input into output events, and that the audio side's reflection mirrors the
 * composition: machines, wires, master flag, names, mutes, missing plug-ins and parameter values.
 * writeMachines replaces every file in the machine directory and reinitialises the catalogue, so a
 * test sees only the machines it wrote; withTemplates writes the two basic templates, which
 * compile to the "Event Based" and "Simple PCM" types def looks up. Machines are added through
 * App.shortcuts into the composition, and App.compositionChangedRefresh must run before
 * App.audio's reflection or work order shows the change.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace Wavelet_Tracker.Tests
{
	public class MachineTests : AppTest
	{
		/// <summary>
		/// Writes the machine files as the Machine Manager's New does, and recompiles the catalogue as Refresh does.
		/// The catalogue compiles plug-ins against the running exe and the two dlls beside it, found from the command line;
		/// under the test host they are beside the tests.
		/// </summary>
		internal static void writeMachines(params string[] nameAndCode)
		{
			BindingFlags privateStatic = BindingFlags.NonPublic | BindingFlags.Static;
			// Private statics set by reflection: the application directory and the exe's name, so
			// compilation finds the exe and its dlls there.
			typeof(MachineCatalogue).GetField("commandPath", privateStatic).SetValue(null, App.applicationDirectory);
			typeof(MachineCatalogue).GetField("commandLine", privateStatic).SetValue(null, "WaveletTracker.exe");
			// Deleting every file first removes machines left by earlier tests, so the catalogue
			// holds only what this call writes.
			foreach (string f in Directory.GetFiles(MachineCatalogue.getMachineDirectory())) File.Delete(f);
			// Arguments alternate name and code: ("Waves", t1, "Pcm", t2) writes Waves.machine and
			// Pcm.machine.
			for (int i = 0; i < nameAndCode.Length; i += 2)
				File.WriteAllText(MachineCatalogue.getMachineDirectory() + Path.DirectorySeparatorChar + nameAndCode[i] + ".machine", nameAndCode[i + 1]);
			// Compiles every file; machines that compile go into the catalogue, those that fail
			// into the failure catalogue.
			App.machines.initialise();
		}

		internal static MachineDefinition def(string type)
		{
			// Linear search by type; the first match wins and an absent type gives null.
			foreach (MachineDefinition d in App.machines.getMachineCatalogue()) if (d.machineType == type) return d;
			return null;
		}

		internal static void withTemplates()
		{
			writeMachines("Waves", MachineCatalogue.getBasicMachineText("default"), "Pcm", MachineCatalogue.getBasicMachineText("simple"));
		}

		[Fact]
		public void templatesCompileAndABrokenPlugInIsAFailureWithItsErrors()
		{
			writeMachines("Waves", MachineCatalogue.getBasicMachineText("default"), "Pcm", MachineCatalogue.getBasicMachineText("simple"),
				"Broken", "public class Broken : MachinePlaybackBase {");
			Assert.Equal(2, App.machines.getMachineCatalogue().Count);
			Assert.Equal("[NO ERROR]", def("Event Based").errorString);
			Assert.Equal("[NO ERROR]", def("Simple PCM").errorString);
			// Exactly one failure is recorded, and it keeps the file name and the compiler errors.
			MachineDefinition broken = (MachineDefinition)Assert.Single(App.machines.getFailureCatalogue());
			Assert.EndsWith("Broken.machine", broken.machineFilename);
			Assert.Contains("Compiler Errors", broken.errorString);
			Assert.StartsWith("FAILED: ", broken.ToString());

			// a helper class may come before the machine class
			MachineDefinition helped = MachineCatalogue.getDefFromString(MachineCatalogue.getBasicMachineText("default")
				.Replace("public class EventBasedMachine", "class Helper {}\npublic class EventBasedMachine"), "Helped.machine");
			Assert.Equal("[NO ERROR]", helped.errorString);
		}

		[Fact]
		public void eachTemplatePlaysANoteAndPassesItsInputOn()
		{
			withTemplates();
			foreach (string type in new string[] { "Event Based", "Simple PCM" })
			{
				// A fresh machine per type from its definition.
				MachinePlaybackBase m = (MachinePlaybackBase)def(type).getMachine();
				// Times are in nanoseconds, as in the composition's rows: 5000000000 is 5 seconds
				// and 100000000 is 100 ms.
				m.seek(5000000000L);
				MachineParameter note = m.findParameter("Note");
				// A note change, value 49 on the semitone scale, for Track #1 through the same
				// tick path a pattern uses.
				m.tick(new ArrayList { new MachineParameterChange(note, new NoteEvent(0, "Semitone Scale", 49, 0), "Track #1", null) });
				// A 440 Hz event at the seek time; the machine must consume it, leaving the input
				// buffer empty, and its output must hold events.
				m.inputs[0].buffer.addEvent(new WaveletEvent(440, 1, 8, 0, 5000000000L));
				m.produce(100000000L);
				List<SoundEvent> events = m.outputs[0].buffer.getForProcessing(5000000000L, 100000000L, false);
				Assert.True(events.Count > 1, type);
				// Every output event lies within the 100 ms window from 5 to 5.1 seconds, and one
				// of the type the template makes starts at 5 seconds exactly.
				Assert.All(events, e => Assert.InRange(e.startTime, 5000000000L, 5100000000L));
				Assert.Contains(events, e => e.eventType == (type == "Simple PCM" ? EventType.AUDIO_PCM : EventType.AUDIO_WAVELETS) && e.startTime == 5000000000L);
				Assert.Empty(m.inputs[0].buffer.getForProcessing(5000000000L, 100000000L, false));
			}
		}

		[Fact]
		public void reflectionBuildsMachinesAndWiresInTheCompositionsOrder()
		{
			withTemplates();
			App.shortcuts.insertMachine(0.1f, 0.1f, def("Simple PCM"));
			App.shortcuts.insertMachine(0.2f, 0.1f, def("Event Based"));
			App.shortcuts.insertMachine(0.3f, 0.1f, def("Event Based"));
			App.shortcuts.getMachine("Event Based #2").setAttribute("Master", true);
			// Two valid wires, one to a machine that does not exist and one from a jack that does
			// not exist; only the two valid ones reach the reflection.
			App.shortcuts.addWire("Simple PCM #1", "Out", "Event Based #2", "In");
			App.shortcuts.addWire("Event Based #1", "Out", "Event Based #2", "In");
			App.shortcuts.addWire("Event Based #1", "Out", "Gone", "In");
			App.shortcuts.addWire("Event Based #1", "No Such Jack", "Event Based #2", "In");
			App.compositionChangedRefresh();

			ArrayList machines = App.audio.reflection.getMachineReflections();
			// Reflections come in the order the machines were inserted.
			Assert.Equal(new string[] { "Simple PCM #1", "Event Based #1", "Event Based #2" },
				new string[] { ((MachineBase)machines[0]).machineName, ((MachineBase)machines[1]).machineName, ((MachineBase)machines[2]).machineName });
			MachinePlaybackBase master = App.audio.findMachineReflection("Event Based #2");
			Assert.True(master.isMaster);
			Assert.False(App.audio.findMachineReflection("Event Based #1").isMaster);

			ArrayList wires = App.audio.reflection.getMachineConnectors();
			Assert.Equal(2, wires.Count);
			// The second valid wire, from #1: its output is the same object as the source's output
			// and its input the master's input, so wires share buffers with the machines they
			// join.
			MachineParameterisedBase wire = (MachineParameterisedBase)wires[1];
			Assert.Same(App.audio.findMachineReflection("Event Based #1"), wire.fromMachine);
			Assert.Same(wire.fromMachine.outputs[0], wire.outputs[0]);
			Assert.Same(master.inputs[0], wire.inputs[0]);

			// the work order of the audio subsystem takes the reflection as it is
			Assert.Equal(5, ProductionHelper.generateWorkOrder(App.audio.reflection).Length);
		}

		[Fact]
		public void theWorkOrderTakesAWireFromOutsideALoopAndHoldsBackTheWiresThatCloseLoops()
		{
			withTemplates();
			for (int i = 0; i < 5; i++) App.shortcuts.insertMachine(0.1f * i, 0.1f, def("Event Based"));
			// Five machines named #1 to #5, with #5 as master.
			App.shortcuts.getMachine("Event Based #5").setAttribute("Master", true);
			// #1 feeds the master and loops with #2; #3 feeds #1 and loops with #4
			foreach (string wire in new string[] { "1-5", "1-2", "2-1", "3-1", "3-4", "4-3" })
				App.shortcuts.addWire("Event Based #" + wire[0], "Out", "Event Based #" + wire[2], "In");
			App.compositionChangedRefresh();

			List<string> wires = new List<string>();
			foreach (MachineWrapper w in App.audio.workOrder)
				if (w.machine.isWire) wires.Add(w.machine.fromMachine.machineName[13] + "-" + w.machine.toMachine.machineName[13]);
			// Only 3-1 and then 1-5 appear; the four wires 1-2, 2-1, 3-4 and 4-3 are held back, so
			// the order has five machines plus two wires, seven entries.
			Assert.Equal(new string[] { "3-1", "1-5" }, wires.ToArray());
			Assert.Equal(7, App.audio.workOrder.Length);
		}

		[Fact]
		public void aMachineWhosePlugInIsMissingStillShowsWithItsMatchError()
		{
			withTemplates();
			App.shortcuts.insertMachine(0.1f, 0.1f, def("Event Based"));
			// A type that no compiled plug-in provides.
			App.shortcuts.getMachine("Event Based #1").getChild("Machine Definition").setAttribute("Machine Type", "Deleted Synth");
			App.compositionChangedRefresh();
			MachinePlaybackBase m = App.audio.findMachineReflection("Event Based #1");
			Assert.NotNull(m);
			Assert.Equal("Deleted Synth", m.machineType);
			// The reflection still builds a machine under the missing type, marked as not an exact
			// match and carrying the reason.
			Assert.False(m.isExactMatch);
			Assert.Contains("dummy machine", m.matchErrorString);
			// A name with no machine gives null.
			Assert.Null(App.audio.findMachineReflection("Nothing"));
		}

		[Fact]
		public void aParameterChangeLandsInTheCompositionAndIsSavedAndReadBack()
		{
			withTemplates();
			App.shortcuts.insertMachine(0.1f, 0.1f, def("Simple PCM"));
			App.compositionChangedRefresh();
			MachinePlaybackBase m = App.audio.findMachineReflection("Simple PCM #1");
			// what the parameter window's sliders send, applied as the machine's wrapper applies it
			m.tick(new ArrayList { new MachineParameterChange(m.findParameter("Volume"), 0.25f, "", null),
				new MachineParameterChange(m.findParameter("Envelope"), 7, "", null) });
			string dir = Path.Combine(home, "saved") + Path.DirectorySeparatorChar;
			App.saveFile(dir, "machines.wtm", false);
			App.newFile();
			// After New the machine is gone, so the values read after loading must come from the
			// file.
			Assert.Null(App.audio.findMachineReflection("Simple PCM #1"));
			App.loadFile(dir + "machines.wtm");
			m = App.audio.findMachineReflection("Simple PCM #1");
			Assert.Equal(0.25f, m.findParameter("Volume").parameterValue);
			Assert.Equal(7, m.findParameter("Envelope").parameterValue);
			Assert.Equal(0, m.findParameter("Waveform").parameterValue);

			// a value kept as a double is read as the float it holds
			CompositionNode volume = App.shortcuts.getMachine("Simple PCM #1").getChild("Parameters").getChildren("Parameter").Find(n => (string)n.getAttribute("Name") == "Volume");
			// Storing 0.75 as a double in the composition; the rebuilt parameter must read it as
			// 0.75f.
			volume.setAttribute("Value", 0.75);
			App.compositionChangedRefresh();
			Assert.Equal(0.75f, App.audio.findMachineReflection("Simple PCM #1").findParameter("Volume").parameterValue);
		}

		[Fact]
		public void renameMuteAndDeleteFollowInTheReflection()
		{
			withTemplates();
			App.shortcuts.insertMachine(0.1f, 0.1f, def("Event Based"));
			App.shortcuts.insertMachine(0.2f, 0.1f, def("Event Based"));
			App.shortcuts.addWire("Event Based #1", "Out", "Event Based #2", "In");
			App.shortcuts.renameMachine("Event Based #2", "Mixer");
			// The Muted attribute alone, refreshed, must show on the reflection.
			App.shortcuts.getMachine("Event Based #1").setAttribute("Muted", true);
			App.compositionChangedRefresh();
			Assert.True(App.audio.findMachineReflection("Event Based #1").isMuted);
			MachineParameterisedBase wire = (MachineParameterisedBase)Assert.Single(App.audio.reflection.getMachineConnectors());
			// The wire's target is the reflection under the new name, so a rename follows through
			// the wire.
			Assert.Same(App.audio.findMachineReflection("Mixer"), wire.toMachine);

			// Removing the source machine also removes its wire from the reflection.
			App.shortcuts.removeMachine("Event Based #1");
			App.compositionChangedRefresh();
			Assert.Single(App.audio.reflection.getMachineReflections());
			Assert.Empty(App.audio.reflection.getMachineConnectors());
		}
	}
}
