/*
 * Declares the abstract factory whose subclasses build a GUIBase.
 */
namespace Wavelet_Tracker {
    public abstract class SubsystemFactory {
        public abstract GUIBase createGUI();
    }
}
