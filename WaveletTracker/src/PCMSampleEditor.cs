/*
 * Fills a vertical pane with a PCMEditor for one sample, above a row of Zoom Out, Zoom In and Cut
 * buttons that each call the matching editor method.
 */
using System;
using Gtk;

namespace Wavelet_Tracker {
	public class PCMSampleEditor {
		public PCMEditor editor;
		public PCMSample sample;
		public VPaned p;

		public PCMSampleEditor(VPaned p, Sample s) {
			this.p = p;
			// The cast throws InvalidCastException when the sample is not a PCMSample.
			sample = (PCMSample)s;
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
			editor = new PCMEditor(sample, this);
			p.Pack1(editor, true, true);

			VBox controlContainer = new VBox();
			HBox buttonBox = new HBox();
			// PackEnd places from the right, so left to right the buttons read Cut, Zoom In, Zoom
			// Out.
			Button b = new Button("Zoom Out");
			b.Clicked += new EventHandler(zoomOut_Click);
			buttonBox.PackEnd(b, false, true, 0);
			b = new Button("Zoom In");
			b.Clicked += new EventHandler(zoomIn_Click);
			buttonBox.PackEnd(b, false, true, 0);
			b = new Button("Cut");
			b.Clicked += new EventHandler(cut_Click);
			buttonBox.PackEnd(b, false, true, 0);

			controlContainer.PackStart(buttonBox, false, true, 0);
			p.Pack2(controlContainer, true, true);
			p.ShowAll();
		}

		private void cut_Click(object sender, EventArgs e) {
			editor.cut();
		}

		private void zoomIn_Click(object sender, EventArgs e) {
			editor.zoomIn();
		}

		private void zoomOut_Click(object sender, EventArgs e) {
			editor.zoomOut();
		}
	}
}
