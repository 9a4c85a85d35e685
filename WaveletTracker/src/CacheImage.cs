/*
 * Holds a System.Drawing image together with a long lastUsed value.
 */
using System.Drawing;


using Gtk;
namespace Wavelet_Tracker{
	public class CacheImage {
		public System.Drawing.Image image;
		public long lastUsed;
	}

}
