namespace Wavelet_Tracker
{
	/// <summary>
	/// Different limitations the wire writer must use when patching machines together
	/// </summary>
	public enum MachineLimitations
    {
		EmitsNotes,
		EmitsWavelets,
		EmitsPCM,
		ProcessNotes,
		ProcessWavelets,
		ProcessPCM,
		ProcessWaveletsAndPCM,
		Undefined
	}
}
