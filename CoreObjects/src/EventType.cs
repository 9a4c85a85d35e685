namespace Wavelet_Tracker
{
    // Types of SoundEvents that can occur
	public enum EventType {
		GENERATE_AUDIO = 0,
		COMMAND_TICK = 1,
		COMMAND_SPECIAL = 2,
		/// <summary>
		/// Values are explicit and skip 3, so an int of 3 maps to no name.
		/// </summary>
		AUDIO_WAVELETS = 4,
		AUDIO_PCM = 5,
		STANDARD_NOTE=6
	}
}
