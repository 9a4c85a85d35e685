namespace Wavelet_Tracker {
    /// <summary>SKELETON</summary>
    public class SampleHandler {
        public static Sample[] sampleTypes = new Sample[0];
        public Sample getSample(int slot) { return null; }
        public void setSample(int slot, Sample s) { }
        public bool loadSample(int slot, string file) { return false; }
        public void clearSample(int slot) { }
    }
}
