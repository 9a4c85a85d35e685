namespace Wavelet_Tracker
{
	/// <summary>
	/// Different limitations the wire writer must use when patching machines together
	/// </summary>
	public enum MachineLimitations
    {
		/// <summary>
		/// EmitsNotes is 0 and so equals None; DCOffset equals EmitsWavelets and Dependent equals
		/// EmitsPCM.
		/// </summary>
		EmitsNotes,
		EmitsWavelets,
		EmitsPCM,
		ProcessNotes,
		ProcessWavelets,
		ProcessPCM,
		ProcessWaveletsAndPCM,
		Undefined,
		// flags the wiring editor combines to colour a machine box
		None = 0, DCOffset = 1, Dependent = 2, Envelopes = 4
	}
}
