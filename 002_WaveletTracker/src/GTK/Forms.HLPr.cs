using System.Drawing;

using PassthroughException = CoreObjects.PassthroughException;

using Gtk;
namespace Wavelet_Tracker{
	public class CacheImage {
		public System.Drawing.Image image;
		public long lastUsed;
	}

}
