/*
 * Shows channel 0 of a PCMSample as a waveform in a GTK drawing area and lets a mouse drag mark a
 * range of pixels. The visible window is the sample range startSample..endSample. OnExposeEvent
 * derives timeMult, in pixels per sample, from that range and the widget width. cut and zoomIn
 * turn the pixel selection back into sample indices through that timeMult, so both depend on the
 * last drawing. cut rewrites the sample's data, and zoomOut restores the full view.
 */
using System;
using System.Drawing;
using Gtk;

namespace Wavelet_Tracker {
	public class PCMEditor : DrawingArea {
		public PCMSample sample;

		private PCMSampleEditor owner;

		private bool mouseDown;
		private int startSample;
		private int endSample;
		private int startSelect = -1;
		private int endSelect = -1;
		private double timeMult;

		public PCMEditor(PCMSample sample, PCMSampleEditor owner) : base() {
			this.sample = sample;
			endSample = sample.sampleLength;
			this.owner = owner;

			this.DoubleBuffered = true;
			this.HeightRequest = 100;
			// Without these masks, the press, release and motion overrides below would receive no
			// events.
			Events = Gdk.EventMask.ExposureMask | Gdk.EventMask.PointerMotionMask | Gdk.EventMask.ButtonPressMask
					| Gdk.EventMask.ButtonReleaseMask;
		}

		protected override bool OnExposeEvent(Gdk.EventExpose evnt) {
			Gdk.Window win = GdkWindow;
			Gdk.Rectangle area = Allocation;

			Gdk.GC gc = new Gdk.GC(win);

			gc.RgbFgColor = new Gdk.Color(0,0,0);
			win.DrawRectangle(gc,true,0,0,area.Width,area.Height);
			gc.RgbFgColor = new Gdk.Color(0,0,255);
			win.DrawRectangle(gc,false,3,3,area.Width-6,area.Height-6);
			gc.RgbFgColor = new Gdk.Color(255,0,0);
			win.DrawLine(gc,3,area.Height/2,area.Width-6,area.Height/2);

			// With a 406-pixel widget and an 800-sample view, timeMult is 400/800 = 0.5 and inc is
			// (800/406)/2 = 0, raised to 1, so every sample is drawn. A 100000-sample view in the
			// same widget steps by 123 samples.
			timeMult = (double)(area.Width-6)/(double)(endSample-startSample);
			int centre = (area.Height-6)/2;
			int inc = (endSample-startSample)/area.Width;
			inc /= 2;
			if(inc<1)
				inc = 1;
			for(int i=startSample; i<endSample; i+=inc) {
				int lastX;
				int lastY;
				{
					if(i>0) {
						lastX = (int)((i-startSample-inc)*timeMult);
						// Values are scaled by centre around the middle line, so 1.0 reaches the
						// top of the inner area and -1.0 its bottom. The +3 below shifts the
						// drawing inside the border.
						lastY = (int)(centre-sample.sampleData[0,i-inc]*centre);
					} else {
						lastX = 0;
						lastY = centre;
					}
				}
				int currX = (int)((i-startSample)*timeMult);
				int currY = (int)(centre-sample.sampleData[0,i]*centre);
				gc.RgbFgColor = new Gdk.Color(255,255,255);
				// A segment turns blue when either end lies inside the selection, which is kept in
				// pixels relative to the inner border.
				if(lastX>=startSelect && lastX<=endSelect)
					gc.RgbFgColor = new Gdk.Color(100,120,250);
				if(currX>=startSelect && currX<=endSelect)
					gc.RgbFgColor = new Gdk.Color(100,120,250);

				win.DrawLine(gc,lastX+3,lastY+3,currX+3,currY+3);
			}

			return false;
		}

		public void cut() {
			int oldStartSample = startSample;
			// Pixels are mapped back through timeMult and offset by the view start. A view
			// starting at 1000 at 0.5 pixels per sample, with selection 100..300, removes samples
			// 1200..1599.
			startSample = (int)(startSelect/timeMult)+oldStartSample;
			endSample = (int)(endSelect/timeMult)+oldStartSample;
			if(startSample<0)
				startSample = 0;
			if(endSample>sample.sampleLength)
				endSample = sample.sampleLength;

			int newLength = sample.sampleLength-(endSample-startSample);
			float[,] newData = new float[sample.numChannels,newLength];

			// make new data array, and copy data that is still there into the new array
			int newSample = 0;
			for(int oldSample=0; oldSample<sample.sampleLength; ++oldSample) {
				if(oldSample<startSample || oldSample>=endSample) {
					for(int c=0; c<sample.numChannels; ++c) {
						newData[c,newSample] = sample.sampleData[c,oldSample];
					}
					++newSample;
				}
			}

			// set, refresh
			sample.sampleData = newData;
			sample.sampleLength = newLength;
			// The length is stored in nanoseconds. The long literal keeps the product out of int
			// range, so 44100 samples at 44100 Hz give 1000000000.
			sample.sampleTime = (newLength * 1000000000L) / sample.sampleRate;
			sample.writeDataToNode();

			// After the cut, the view returns to the whole sample, which is now shorter.
			this.startSample = 0;
			this.endSample = sample.sampleLength;
			QueueDraw();
		}
		public void zoomIn() {
			int oldStartSample = startSample;
			startSample = (int)(startSelect/timeMult)+oldStartSample;
			endSample = (int)(endSelect/timeMult)+oldStartSample;
			if(startSample<0)
				startSample = 0;
			if(endSample>sample.sampleLength)
				endSample = sample.sampleLength;

			QueueDraw();
		}
		public void zoomOut() {
			this.startSample = 0;
			this.endSample = sample.sampleLength;
			QueueDraw();
		}

		protected override bool OnButtonPressEvent(Gdk.EventButton e) {
			mouseDown = true;
			int xPos = (int)e.X;

			Gdk.Rectangle area = Allocation;

			if(xPos>=3 && xPos<=area.Width-3) {
				startSelect = endSelect = xPos-3;
				QueueDraw();
			}
			return false;
		}
		protected override bool OnButtonReleaseEvent(Gdk.EventButton evnt) {
			mouseDown = false;
			return false;
		}
		protected override bool OnMotionNotifyEvent(Gdk.EventMotion e) {
			if(mouseDown) {
				int xPos = (int)e.X;

				Gdk.Rectangle area = Allocation;

				if(xPos<0)
					xPos = 0;
				if(xPos>area.Width)
					xPos = area.Width;
				xPos -= 3;	// the selection is kept in drawing co-ordinates, inside the 3 pixel border

				// During a drag the selection only widens. Moving left of its start extends the
				// start, and moving right of its end extends the end.
				if(xPos<startSelect) {
					startSelect = xPos;
					QueueDraw();
				} else if(xPos>endSelect) {
					endSelect = xPos;
					QueueDraw();
				}
			}
			return false;
		}
	}
}
