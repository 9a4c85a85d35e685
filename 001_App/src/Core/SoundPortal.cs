namespace Wavelet_Tracker {
    /// <summary>SKELETON</summary>
    public class SoundPortal {
        public int sampleRate = 44100;
        public double latency = 0.05;
    }
}
