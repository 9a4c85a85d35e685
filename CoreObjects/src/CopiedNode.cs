/// <summary>
/// A command taken by the cut or copy tool, with its place relative to the selection's corner.
/// </summary>

namespace Wavelet_Tracker {
    public class CopiedNode {
        /// <summary>
        /// Offsets from the selection's corner: xLoc counts tracks from selStartX, yLoc counts rows
        /// from selStartY.
        /// </summary>
        public int xLoc;
        public int yLoc;
        public CompositionNode data;
        public EditingTrack origin;

        public CopiedNode(int xLoc, int yLoc, CompositionNode data, EditingTrack origin) {
            this.xLoc = xLoc;
            this.yLoc = yLoc;
            this.data = data;
            this.origin = origin;
        }
    }
}
