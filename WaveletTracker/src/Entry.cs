/*
 * Starts the application: keeps any command-line file path for App, builds the subsystem factory,
 * then runs App._Main, showing an error dialog if either step throws.
 */
namespace Wavelet_Tracker
{
	using System;

	class Entry
	{

		[STAThread]
		public static void Main(string[] args)
		{
			if (args.Length > 0) {
                App.openingFileFromExplorer = args[0];
            }
        
			try {
				App.factory = new WindowsSubsystemFactory();
			} catch (Exception e) {
				ErrorDialog.Show("Failed creating factory, the application must terminate: " + e);
				return;
			}

			try
			{
				App._Main();
			}
			catch(Exception e)
			{
				ErrorDialog.Show("Failed _Main(), the application has terminated unexpectedly: " + e);
			}

			


		}
	}
}
