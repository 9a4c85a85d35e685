/*
 * Draws one waveform sample and lets the user edit it by dragging the mouse across it. Drawing
 * fills the background, draws a frame and a centre line inset by 3 pixels, and plots sampleData
 * inside that frame. Each expose also stores timeMult and valueOffset, which the motion handler
 * reuses to turn mouse positions back into sample indices and values, so editing depends on at
 * least one prior draw. smooth, noise and revert replace or change sampleData and then redraw;
 * save writes it back to the sample's node.
 */
using System;

using Gtk;
using Gdk;

namespace Wavelet_Tracker{
	public class WaveformEditor:DrawingArea{
		public WaveformSample sample=null;
		int pressX=-1;
		WaveformSampleEditor owner;
		bool mouseDown=false;
		double timeMult;
		int valueOffset;

		public WaveformEditor(WaveformSample sample, WaveformSampleEditor owner){
			this.sample=sample;
			this.owner=owner;
			this.DoubleBuffered = true;
			this.HeightRequest=100;
			this.Events = EventMask.ExposureMask | EventMask.PointerMotionMask | EventMask.ButtonPressMask | EventMask.ButtonReleaseMask;
		}

		// Drawing
		protected override bool OnExposeEvent (EventExpose evnt)
		{
			Gdk.Window win = GdkWindow;
			Gdk.Rectangle bounds = Allocation;

			Gdk.GC gc = new Gdk.GC(win);
			gc.RgbFgColor = new Gdk.Color(0,0,0);
			win.DrawRectangle(gc, true, 0, 0, bounds.Width, bounds.Height);

			gc.RgbFgColor = new Gdk.Color(0,0,255);
			win.DrawRectangle(gc, false, 3, 3, bounds.Width-6, bounds.Height-6);

			gc.RgbFgColor = new Gdk.Color(255,0,0);
			win.DrawLine(gc, 3, bounds.Height/2, bounds.Width-6, bounds.Height/2);

			// timeMult converts a sample index to an x pixel. valueOffset is half the inner
			// height: a sample of +1 plots at the top and -1 at the bottom, for example 3 and 97
			// when the height is 100 (valueOffset 47).
			timeMult = (double)(bounds.Width-6) / WaveformSample.waveformSize;
			valueOffset = (bounds.Height-6) / 2;

			// calculate plot resolution
			int plotRes = WaveformSample.waveformSize / bounds.Width;
			// The plot steps through the samples, at about four per pixel column. For example,
			// eight samples per pixel give a step of 2, and the step never drops below 1.
			plotRes /= 4;
			if (plotRes<1) plotRes = 1;

			for (int i=0;i<WaveformSample.waveformSize;i+=plotRes){
				int prevX;
				int prevY;
				if (i>0){
					prevX = (int)((i-plotRes) * timeMult);
					prevY = (int)(valueOffset-(sample.sampleData[i-plotRes])*valueOffset);
				}else{
					prevX=0;
					prevY=valueOffset;
				}
				int nx = (int)(i * timeMult);
				int ny = (int)(valueOffset-(sample.sampleData[i])*valueOffset);
				gc.RgbFgColor = new Gdk.Color(255,255,255);
				win.DrawLine(gc, prevX+3, prevY+3, nx+3, ny+3);
			}
			return false;
		}

		public void save(){
			sample.writeDataToNode();
		}

		public void revert(){
			// Rebuilds a sample from the stored node and takes only its data, so any edits not yet
			// saved are discarded.
			sample.sampleData=((WaveformSample)(sample.newInstance(sample.sampleNode))).sampleData;
			QueueDraw();
		}

		// Do a 3 point convolution
		public void smooth(){
			// The result goes into a new array so that every output reads only the unsmoothed
			// neighbours. Missing neighbours at the two ends count as 0. Example: 0, 1, 0 becomes
			// 0.5 in the middle.
			float[] newData = new float[WaveformSample.waveformSize];
			for (int x=0;x<WaveformSample.waveformSize;x++){
				float left=0;
				if (x>0) left = sample.sampleData[x-1];
				float centre=sample.sampleData[x];
				float right=0;
				if (x<WaveformSample.waveformSize-1) right=sample.sampleData[x+1];
				newData[x] = (left*0.25f)+(centre*0.5f)+(right*0.25f);
			}
			sample.sampleData = newData;
			QueueDraw();
		}

		// Add some noise
		public void noise(){
			// Starting both bounds at 0 keeps zero inside the measured range. Example: data in
			// -0.5..0.8 gives delta 0.13, so each sample moves by at most ±0.065 before clamping
			// to -1..1.
			float max=0;
			float min=0;
			for (int x=0;x<WaveformSample.waveformSize;x++){
				float val = sample.sampleData[x];
				if (val>max) max = val;
				if (val<min) min = val;
			}
			float delta = max-min;
			delta *= 0.1f; // 10% of the range

			Random r = new Random();
			for (int x=0;x<WaveformSample.waveformSize;x++){
				float val = sample.sampleData[x];
				val += (float)((r.NextDouble()-0.5)*delta);
				if (val>1) val = 1;
				if (val<-1) val = -1;
				sample.sampleData[x] = val;
			}

			QueueDraw();
		}

		protected override bool OnButtonPressEvent(EventButton e)
		{
			this.mouseDown = true;
			this.pressX = (int)(e.X);
			return false;
		}

		protected override bool OnButtonReleaseEvent(EventButton evnt)
		{
			this.mouseDown = false;
			return false;
		}

		protected override bool OnMotionNotifyEvent(EventMotion e)
		{
			if (this.mouseDown){
				int mouseX = (int)e.X;
				int mouseY = (int)e.Y;
				Gdk.Rectangle bounds = Allocation;

				if (mouseX>=3 && mouseX<=bounds.Width-3 && mouseY>=3 && mouseY<=bounds.Height-3){
					// the wave is drawn inside a 3 pixel border
					int pixMin = Math.Min((int)((pressX-3)/timeMult), (int)((mouseX-3)/timeMult));
					// Every index from the previous pointer x up to the current one gets the same
					// value, so a fast drag leaves no gaps. The upper bound uses -2 instead of -3
					// so the span reaches one pixel further right. val inverts the drawing
					// mapping: y of 3 gives +1.
					int pixMax = Math.Max((int)((pressX-2)/timeMult), (int)((mouseX-2)/timeMult));
					double val = (double)(valueOffset-(mouseY-3)) / (double)(valueOffset);
					for (int i=pixMin;i<pixMax;i++){
						if (i>=0 && i<WaveformSample.waveformSize){
							sample.sampleData[i] = (float)val;
						}
					}
					// The next motion event fills onward from this position, so consecutive moves
					// cover a continuous span.
					pressX=mouseX;
					QueueDraw();

				}
			}

			return false;
		}
	}
}
