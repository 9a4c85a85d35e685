/*
 * Describes a machine loaded from a file and builds live machine instances from its compiled
 * assembly. A definition starts out invalid with a generic error message, and getMachine creates
 * an instance of the named type and links it back to this definition.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using System.Windows.Forms;

namespace Wavelet_Tracker
{
    public enum ParameterType {
        Continuous,
        Discrete,
        Switch,
        Keyboard,
        Arrangement,
        TPDB,
        BPDM,
        Unknown,
        // names used by the editors of other versions
        ParameterValue = Discrete, ParameterContinuous = Continuous, ParameterToggle = Switch,
        ParameterNote = Keyboard, Note = Keyboard, KeysOnly = Keyboard,
        Pattern = Arrangement, Tempo = TPDB, Resolution = BPDM
    }
	/// <summary>
	/// Contains extra file data about machines
	/// </summary>
	public class MachineDefinition : MachineBase
    {
		public string machineFilename;			
		public string machineCRC;
		public bool isValid;
		public string errorString;
        public CompilerResults machineAssembly;
        public string typeName;

		public MachineDefinition() : base("Dummy", "Dummy", 0, "DummName") {
			isValid = false;
			errorString = "UNKNOWN ERROR";
		}

		public virtual MachineBase getMachine() {
			// The type lookup ignores case and passes one string as the constructor argument; the
			// new machine then points back to this definition through machineDef.
			Assembly assembly = machineAssembly.CompiledAssembly;
			// create instances of synth objects
			MachineBase machine = (MachineBase)assembly.CreateInstance(typeName, true, BindingFlags.Default, null, new object[]{"TEST!"}, null, null);
			machine.machineDef = this;
			return machine;
		}

		public override string toShortString()
		{
			return ""+machineType+" v"+machineVersion;
		}

		public override string ToString() {
			if (!isValid) return "FAILED: "+machineFilename;
			return ToString(false);
		}
	}
}
