/*
 * Edits an envelope sample's list of time/level points through a graph pane and a column of spin
 * buttons, writing each change back with writeDataToNode. The constructor only stores the pane and
 * the sample. drawControls must run before anything else, because it creates the graph and the
 * control lists that updateControls and the handlers index into. Adding or removing a point
 * rebuilds the whole pane, while editing one value only adjusts the neighbouring bounds and queues
 * a redraw of the graph.
 */
using System;
using Gtk;
using System.Collections;

namespace Wavelet_Tracker {
	public class EnvelopeSampleEditor {
		public EnvelopeEditor editor;
		public EnvelopeSample sample;
		public VPaned p;
		/// <summary>
		/// Stored times are divided by this to give the whole milliseconds shown in the time spin
		/// buttons, and multiplied by it when written back, so 250 ms is stored as 250,000,000.
		/// </summary>
		long divider = 1000000;

		/// <summary>
		/// Holds one spin button per point, in point order, so a control's position in its list is
		/// its point index.
		/// </summary>
		ArrayList timeControls;
		ArrayList valueControls;
		
		/// <summary>
		/// Set while updateControls assigns values, so that the ValueChanged events this raises do
		/// not write back to the sample.
		/// </summary>
		bool ignoreValueChanges = false;

		public EnvelopeSampleEditor(VPaned p, Sample s){
			this.p = p;
			sample = (EnvelopeSample)s;
		}

		public void drawControls() {
			// Destroys whatever the pane held, including a previous editor, before the new
			// children are packed.
			if(p.Child1 != null) {
				p.Child1.Destroy();
			}
			if(p.Child2 != null) {
				p.Child2.Destroy();
			}
			
			editor = new EnvelopeEditor(sample, this);
			p.Pack1(editor, true, true);

			VBox controlContainer = new VBox();

			HBox pointControlBox = new HBox();
			Button b = new Button("Add Point");
			b.Clicked += new EventHandler(addPoint_Click);
			pointControlBox.PackEnd(b, false, true, 0);
			b = new Button("Remove Point");
			b.Clicked += new EventHandler(removePoint_Click);
			pointControlBox.PackEnd(b, false, true, 0);
			
			controlContainer.PackStart(pointControlBox, false, true, 0);

			timeControls = new ArrayList();
			valueControls = new ArrayList();

			for(int i = 0; i < sample.numPoints; i ++) {
				HBox row = new HBox();
				Label lbl = new Label("Time " + (i+1) + " (ms)");
				row.PackStart(lbl, false, true, 0);
				// The range starts at zero and is replaced by updateControls with the neighbouring
				// points' times.
				SpinButton sb = new SpinButton(new Adjustment(0,0,0,1,1,1), 0.01, 0);
				
				
				sb.ValueChanged += new EventHandler(timeC_ValueChanged);
				timeControls.Add(sb);
				row.PackStart(sb, false, true, 0);		
				lbl = new Label("Level " + (i+1));
				row.PackStart(lbl, false, true, 0);
				// Levels range from -1 to 1 in steps of 0.001 and are shown to three decimals.
				sb = new SpinButton(new Adjustment(0,-1,1,0.001,0.001,0.001), 0.01, 3);
				sb.ValueChanged += new EventHandler(levelC_ValueChanged);
				valueControls.Add(sb);
				row.PackStart(sb, false, true, 0);
				
				controlContainer.PackStart(row, false, true, 0);
			}
			p.Pack2(controlContainer, true, true);
			updateControls();
			p.ShowAll();
		}

		internal void updateControls() {
			ignoreValueChanges = true;
			
			for(int i = 0; i < sample.numPoints; i ++) {
				SpinButton timeControl = (SpinButton)timeControls[i];
				if(i > 0) {
					// Each time is bounded by its neighbours so points cannot change order, and
					// integer division truncates to whole milliseconds.
					timeControl.Adjustment.Lower = (int)(sample.PAHDSRO_Times[i-1] / divider);
				} else {
					timeControl.Adjustment.Lower = 0;
					timeControl.CanFocus = false;
				}
				if(i < sample.numPoints-1) {
					timeControl.Adjustment.Upper = (int)(sample.PAHDSRO_Times[i+1] / divider);
				} else {
					// The last point may move up to one millisecond beyond the current sample
					// time, and the time handler then extends the sample.
					timeControl.Adjustment.Upper = (int)(sample.sampleTime / divider) + 1;
				}
				timeControl.Value = (int)(sample.PAHDSRO_Times[i]/divider);
				
				SpinButton valueControl = (SpinButton)valueControls[i];
				valueControl.Value = sample.PAHDSRO_Values[i];
			}
			
			ignoreValueChanges = false;
		}
		
		private void addPoint_Click(object sender, EventArgs e) {
			if(sample.numPoints == 32) {
				return;
			}
			
			// Adds a new point to the envelope
			long[] times = new long[sample.numPoints + 1];
			float[] values = new float[sample.numPoints + 1];
			
			for(int i = 0; i < sample.numPoints; i++) {
				times[i] = sample.PAHDSRO_Times[i];
				values[i] = sample.PAHDSRO_Values[i];
			}
			// The new point sits 100 ms after the last one (100,000,000 / divider) and repeats its
			// level. This reads the last point, so at least one point must already exist.
			times[sample.numPoints] = sample.PAHDSRO_Times[sample.numPoints-1] + 100000000;
			values[sample.numPoints] = sample.PAHDSRO_Values[sample.numPoints-1];
			
			sample.PAHDSRO_Times = times;
			sample.PAHDSRO_Values = values;
			sample.numPoints++;
			// The sample length always follows the last point's time.
			sample.sampleTime = sample.PAHDSRO_Times[sample.numPoints-1];
			sample.writeDataToNode();
			
			drawControls();
		}

		private void removePoint_Click(object sender, EventArgs e) {
			// At least three points are kept, and only the last point is ever removed.
			if(sample.numPoints == 3) {
				return;
			}
			
			// Remove last point from an envelope
			long[] times = new long[sample.numPoints-1];
			float[] values = new float[sample.numPoints-1];
			
			for(int i = 0; i < sample.numPoints-1; i++) {
				times[i] = sample.PAHDSRO_Times[i];
				values[i] = sample.PAHDSRO_Values[i];
			}
			
			sample.PAHDSRO_Times = times;
			sample.PAHDSRO_Values = values;
			sample.numPoints--;
			sample.sampleTime = sample.PAHDSRO_Times[sample.numPoints-1];
			sample.writeDataToNode();
			
			drawControls();
		}

		private void levelC_ValueChanged(object sender, EventArgs e) {
			if(ignoreValueChanges){
				return;
			}
			// The sender's position in valueControls gives the point index.
			int idx = valueControls.IndexOf(sender);
			sample.PAHDSRO_Values[idx] = (float)((SpinButton)sender).Value;
			sample.writeDataToNode();
			editor.QueueDraw();
		}

		private void timeC_ValueChanged(object sender, EventArgs e) {
			if(ignoreValueChanges) {
				return;
			}
			int idx = timeControls.IndexOf(sender);
			if(idx > 0) {
				SpinButton prev = (SpinButton)timeControls[idx-1];
				// Narrows the neighbours' ranges to the new value so they cannot be moved past
				// this point.
				prev.Adjustment.Upper = ((SpinButton)sender).Value;
			}
			if(idx < sample.numPoints - 1) {
				SpinButton next = (SpinButton)timeControls[idx+1];
				next.Adjustment.Lower = ((SpinButton)sender).Value;
			} else {
				((SpinButton)sender).Adjustment.Upper = ((SpinButton)sender).Value+1;
				sample.sampleTime = (long)((SpinButton)sender).Value * divider;
			}
			sample.PAHDSRO_Times[idx] = (long)((SpinButton)sender).Value * divider;
			sample.writeDataToNode();
			editor.QueueDraw();
		}
	}
}
