/*
 * Checks that a started App has loaded an autoload composition with machine wiring and a 64-row
 * arrangement.
 */
using Xunit;

namespace Wavelet_Tracker.Tests
{
	public class SmokeTests : AppTest
	{
		[Fact]
		public void startLoadsTheAutoloadComposition()
		{
			Assert.NotNull(App.composition.getNode("Wiring/Machines"));
			Assert.Equal(64, App.shortcuts.getArrangementLength());
		}
	}
}
