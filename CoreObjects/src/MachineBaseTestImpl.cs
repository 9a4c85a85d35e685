namespace Wavelet_Tracker
{
	/// <summary>
	/// Minimal machine implementation for testing.
	/// </summary>
	public class MachineBaseTestImpl : MachineBase
    {

		/// <summary>
		/// The fourth base argument is always empty for this test machine.
		/// </summary>
		public MachineBaseTestImpl(string name, string author, int vers) : base(name, author, vers, "") {
            
		}

		public override string toShortString() {
			return "Null Machine ("+machineName+")";
		}
	}
}
