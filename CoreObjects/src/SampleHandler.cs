using System.Runtime.CompilerServices;

namespace Wavelet_Tracker {
    /// <summary>
    /// The sample bank: the samples kept in the composition's "Samples" node, one per slot.
    /// </summary>
    public class SampleHandler {
        /// <summary>A prototype of each sample type, in the order they are offered and tried on files.</summary>
        public static Sample[] sampleTypes = new Sample[] { new WaveformSample(), new EnvelopeSample(), new PCMSample() };

        // The sample built from each sample node, so a refresh does not decode the data again.
        private ConditionalWeakTable<CompositionNode, Sample> built = new ConditionalWeakTable<CompositionNode, Sample>();

        /// <returns>The sample in a slot, or null if the slot is empty or holds a type we don't know.</returns>
        public Sample getSample(int slot) {
            CompositionNode sampleDef = App.shortcuts.getSampleDef(slot);
            if (sampleDef == null) return null;
            Sample sample;
            // Keys are held weakly, so an entry goes when its node is collected; until then each
            // call returns the same instance.
            if (built.TryGetValue(sampleDef, out sample)) return sample;
            foreach (Sample prototype in sampleTypes) {
                // The first prototype whose type matches wins; an unknown type returns null and
                // caches nothing.
                if (prototype.sampleType.Equals(sampleDef.getAttribute("Sample Type"))) {
                    sample = prototype.newInstance(sampleDef);
                    built.Add(sampleDef, sample);
                    return sample;
                }
            }
            return null;
        }

        public void setSample(int slot, Sample sample) {
            App.shortcuts.setSample(slot, sample);
            // ConditionalWeakTable.Add throws on an existing key, so any old entry is removed
            // first.
            built.Remove(sample.sampleNode);
            built.Add(sample.sampleNode, sample);
        }

        /// <summary>
        /// Loads a file into a slot with the first sample type that can parse it.
        /// </summary>
        /// <returns>false if no sample type understands the file.</returns>
        public bool loadSample(int slot, string file) {
            // The order of sampleTypes decides which type claims a file that several could parse.
            foreach (Sample prototype in sampleTypes) {
                if (prototype.canParseFile(file)) {
                    Sample sample = prototype.newInstance();
                    sample.loadFile(file);
                    setSample(slot, sample);
                    return true;
                }
            }
            return false;
        }

        public void clearSample(int slot) {
            App.shortcuts.clearSample(slot);
        }
    }
}
