/*
 * Fills a vertical pane with a WaveformEditor for one sample, above Save, Revert, Smooth and Noise
 * buttons that each call the matching editor method.
 */
using System;
using Gtk;

namespace Wavelet_Tracker {
	public class WaveformSampleEditor {
		public WaveformEditor editor;
		public WaveformSample sample;
		public VPaned p;

		public WaveformSampleEditor(VPaned p, Sample s) {
			this.p = p;
			// The cast throws InvalidCastException when the sample is not a WaveformSample.
			sample = (WaveformSample)s;
		}

		public void drawControls() {
			// Destroys whatever the pane held, so drawControls can be called again to rebuild it
			// for the same sample.
			if(p.Child1 != null) {
				p.Child1.Destroy();
			}
			if(p.Child2 != null) {
				p.Child2.Destroy();
			}

			// editor is replaced on each call; the button handlers use whichever editor was built
			// last.
			editor = new WaveformEditor(sample, this);
			p.Pack1(editor, true, true);

			VBox controlContainer = new VBox();
			HBox buttonBox = new HBox();
			// PackEnd places from the right, so left to right the buttons read Save, Revert,
			// Smooth, Noise.
			Button b = new Button("Noise");
			b.Clicked += new EventHandler(noise_Click);
			buttonBox.PackEnd(b, false, true, 0);
			b = new Button("Smooth");
			b.Clicked += new EventHandler(smooth_Click);
			buttonBox.PackEnd(b, false, true, 0);
			b = new Button("Revert");
			b.Clicked += new EventHandler(revert_Click);
			buttonBox.PackEnd(b, false, true, 0);
			b = new Button("Save");
			b.Clicked += new EventHandler(save_Click);
			buttonBox.PackEnd(b, false, true, 0);

			controlContainer.PackStart(buttonBox, false, true, 0);
			p.Pack2(controlContainer, true, true);
			p.ShowAll();
		}

		private void save_Click(object sender, EventArgs e) {
			editor.save();
		}

		private void revert_Click(object sender, EventArgs e) {
			editor.revert();
		}

		private void smooth_Click(object sender, EventArgs e) {
			editor.smooth();
		}

		private void noise_Click(object sender, EventArgs e) {
			editor.noise();
		}
	}
}
