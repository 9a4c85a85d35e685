/*
 * An empty class whose only member is a parameterless constructor.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;



namespace Wavelet_Tracker
{
	public class GUI
	{
		public GUI()
		{
		}
	}
}
