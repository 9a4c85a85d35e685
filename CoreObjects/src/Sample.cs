/*
 * Base for sample types whose name, type and length are mirrored into a CompositionNode: setting
 * any of those properties writes the matching attribute straight into sampleNode. Subclasses parse
 * files, create instances from saved nodes, supply events for a time range, and move their own
 * data to and from the node through the read and write hooks.
 */
using System.Collections.Generic;

namespace Wavelet_Tracker
{
    public abstract class Sample
    {
        public CompositionNode sampleNode;

        private string _sampleName;
        public string sampleName {
            get { return _sampleName; }
            // sampleNode must exist before any assignment, because the setter writes into it.
            set { _sampleName = value; sampleNode.setAttribute("Sample Name", _sampleName); }
        }

        private string _sampleType;
        public string sampleType {
            get { return _sampleType; }
            set { _sampleType = value; sampleNode.setAttribute("Sample Type", _sampleType); }
        }

        public string sampleDesc;

        private long _sampleTime;
        public long sampleTime {
            get { return _sampleTime; }
            set { _sampleTime = value; sampleNode.setAttribute("Sample Time", _sampleTime); }
        }

        protected Sample()
        {
            // The node is created first because the property assignments below write into it.
            sampleNode = new CompositionNode("Sample");
            sampleName = "???";
            sampleType = "???";
            sampleDesc = "???";
            sampleTime = 0;
        }

        public abstract Sample newInstance();

        public abstract Sample newInstance(CompositionNode sampleDef);

        public abstract bool canParseFile(string fileName);

        public abstract void loadFile(string fileName);

        protected void readInfo(CompositionNode sampleDef)
        {
            // Rebinds to the given node and fills the backing fields directly, so loading does not
            // write the same values back. "Sample Time" must be stored as a boxed long for its
            // unboxing cast to succeed.
            this.sampleNode = sampleDef;

            _sampleName = (string)sampleNode.getAttribute("Sample Name");
            _sampleType = (string)sampleNode.getAttribute("Sample Type");
            sampleDesc = "???";
            _sampleTime = (long)sampleNode.getAttribute("Sample Time");

            readDataFromNode();
        }

        protected abstract void writeDataToNodeImpl();

        protected abstract void readDataFromNode();

        public void writeDataToNode()
        {
            writeDataToNodeImpl();
            // Each write marks the composition as changed, so the sample's data is included when
            // it is saved.
            App.shortcuts.setCompositionChanged(true);
        }

        public abstract void newSample(object[] args);

        public override string ToString()
        {
            // The time is divided by 1,000,000, so 2,500,000,000 shows as "2500ms".
            return "(" + sampleType + ")  " + sampleName + " - " + (sampleTime / 1000000) + "ms";
        }

        public abstract List<SoundEvent> getSampleEvents(long startTime, long endTime);
    }
}
