namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public static class TickGenerator
	{
		public static Tick[] generateMasterTickTimes(int startTick, int endTick) { return new Tick[] { new Tick(0, 0) }; }
		public static Tick[] generatePatternTickTimes(CompositionNode pattern, long tickLength, long absStart) { return new Tick[] { new Tick(absStart, 0) }; }
	}
}
