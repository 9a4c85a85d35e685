namespace Wavelet_Tracker
{
	/// <summary>SKELETON</summary>
	public static class ErrorDialog
	{
		public static void Show(string text) { System.Console.Error.WriteLine(text); }
	}
}
