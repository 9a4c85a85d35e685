/// <summary>
/// A tool that lowers each selected pattern value (a note, a number) by one.
/// </summary>

namespace Wavelet_Tracker {
    public class TransposeDownEditingTool : TransposeUpEditingTool {

        /// <summary>
        /// Same tool with a step of -1. The zero floor in run keeps lowered values from going
        /// negative.
        /// </summary>
        public TransposeDownEditingTool()
            : base("Subtract", -1) {
        }
    }
}
