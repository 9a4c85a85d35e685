namespace Wavelet_Tracker
{
	/// <summary>
	/// A named machine input or output with its own sound buffer.
	/// </summary>
	public class MachineConnection
    {
		public SoundBuffer buffer;
		public string name;
		public MachineConnection(string name) {
			// Each connection starts with its own new buffer rather than a shared one.
			buffer = new SoundBuffer();
			this.name = name;
		}
        public override string ToString()
        {
            return name;
        }
	}
}
