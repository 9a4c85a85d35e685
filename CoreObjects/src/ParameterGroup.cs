namespace Wavelet_Tracker
{
	/// <summary>
	/// Parameter groups with a fixed meaning: group 0 holds a machine's global parameters,
	/// whose single track may not be renamed or deleted.
	/// </summary>
	public static class ParameterGroup
	{
		/// <summary>
		/// Use this index instead of a literal zero when testing for the global group.
		/// </summary>
		public const int Global = 0;
	}
}
