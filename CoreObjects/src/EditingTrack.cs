/// <summary>
/// A track as an editor shows it: the node holding its commands, the parameter
/// (or arrangement column) it drives, its name, and the pattern it belongs to.
/// </summary>

namespace Wavelet_Tracker {
    /// <summary>
    /// Plain holder: the constructor only copies its four arguments. The editing tools compare
    /// patternDef's name with "Arrangement" to skip arrangement edits.
    /// </summary>
    public class EditingTrack {
        public CompositionNode trackRoot;
        public MachineParameter trackTarget;
        public string trackName;
        public CompositionNode patternDef;

        public EditingTrack(CompositionNode trackRoot, MachineParameter trackTarget, string trackName, CompositionNode patternDef) {
            this.trackRoot = trackRoot;
            this.trackTarget = trackTarget;
            this.trackName = trackName;
            this.patternDef = patternDef;
        }
    }
}
