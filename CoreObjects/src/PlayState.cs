namespace Wavelet_Tracker
{
	/// <summary>
	/// Enumeration of play states
	/// </summary>
	public enum PlayState
    {
		/// <summary>
		/// No explicit values, so each state takes its position counting from zero.
		/// </summary>
		STOPPED,
		PREBUFFERING,
		BUFFERED,
		RUNNING,
		PLAYING
	}
}
