/*
 * Draws a row of numLEDs cells in a Windows Forms control and lights those below Value. Each
 * cell's band (low, mid or max) comes from comparing its position, as a fraction of the bar, with
 * the three intensity thresholds. The band then gives the cell a lit or a dark brush. Setting
 * Value clamps it and invalidates the control, so OnPaint redraws every cell. Cells are filled
 * only in the isHorizontal branch.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Wavelet_Tracker {
	public class LedBar : UserControl {
		private int val;
		public  int numLEDs = 20;
		/// <summary>
		/// Thresholds are fractions of the bar's length. A cell at fraction f uses the low band
		/// while f &lt; 0.6, the mid band while f &lt; 0.8 and the max band while f &lt; 1.0.
		/// </summary>
		private float lowIntensity = 0.6f;
		private float midIntensity = 0.8f;
		private float maxIntensity = 1.0f;
		private bool isHorizontal = true;

		private Brush lowIntensityBrush;
		private Brush lowIntensityBrushLight;
		private Brush midIntensityBrush;
		private Brush midIntensityBrushLight;
		private Brush maxIntensityBrush;
		private Brush maxIntensityBrushLight;

		private Pen pen;

		//constructor
		public LedBar() {
			// Each gradient is defined on a unit square, so OnPaint can scale, rotate and place it
			// for each cell through its transform.
			lowIntensityBrush = new LinearGradientBrush(new RectangleF(0.0f,0.0f,1.0f,1.0f),Color.Green,Color.Black,0.0f);
			lowIntensityBrushLight = new LinearGradientBrush(new RectangleF(0.0f,0.0f,1.0f,1.0f),Color.LightGreen,Color.DarkGreen,0.0f);
			midIntensityBrush = new LinearGradientBrush(new RectangleF(0.0f,0.0f,1.0f,1.0f),Color.Brown,Color.Black,0.0f);
			midIntensityBrushLight = new LinearGradientBrush(new RectangleF(0.0f,0.0f,1.0f,1.0f),Color.Yellow,Color.Brown,0.0f);
			maxIntensityBrush = new LinearGradientBrush(new RectangleF(0.0f,0.0f,1.0f,1.0f),Color.DarkRed,Color.Black,0.0f);
			maxIntensityBrushLight = new LinearGradientBrush(new RectangleF(0.0f,0.0f,1.0f,1.0f),Color.Red,Color.DarkRed,0.0f);
			pen = new Pen(Color.Gray);

			//setting these is important to stop flickering
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
		}
		//override the onpaint
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Size s = Size;
			// Integer division: a 206-pixel-wide bar with 20 LEDs gives 205/20 = 10-pixel cells,
			// and the 5 spare pixels stay blank at the right.
			int ledWidth = (s.Width-1)/numLEDs;
			int yHeadroom = Size.Height-1;
			// Cell i is lit when i/numLEDs falls below val/numLEDs. With 20 LEDs and Value 13,
			// that is cells 0 to 12, up to float rounding.
			float valuePercent = (float)val/(float)numLEDs;
			float ledPercent = 1.0f/numLEDs;
			float levelPercent = 0.0f;
			Graphics g = e.Graphics;
			Brush usedBrush = null;
			if(isHorizontal) {
				for(int i=0; i<numLEDs; ++i) {
					levelPercent = ledPercent*i;
					if(levelPercent<lowIntensity) {
						if(levelPercent<valuePercent)
							usedBrush = lowIntensityBrushLight;
						else
							usedBrush = lowIntensityBrush;
					} else if(levelPercent<midIntensity) {
						if(levelPercent<valuePercent)
							usedBrush = midIntensityBrushLight;
						else
							usedBrush = midIntensityBrush;
					} else if(levelPercent<maxIntensity) {
						if(levelPercent<valuePercent)
							usedBrush = maxIntensityBrushLight;
						else
							usedBrush = maxIntensityBrush;
					}
					if(usedBrush is LinearGradientBrush) {
						LinearGradientBrush brush = usedBrush as LinearGradientBrush;
						brush.WrapMode = WrapMode.TileFlipXY;
						// The same brush object serves every cell, so its transform is reset
						// before each one. These calls prepend, so in effect the unit gradient is
						// scaled to 1.2 times the cell, rotated 45 degrees, then moved to the
						// cell's left edge. TileFlipXY mirrors the gradient where it repeats.
						brush.ResetTransform();
						brush.TranslateTransform(i*ledWidth,0.0f);
						brush.RotateTransform(45.0f);
						brush.ScaleTransform(ledWidth*1.2f,yHeadroom*1.2f);
						g.FillRectangle(brush,i*ledWidth,0,ledWidth,yHeadroom);
						g.DrawRectangle(pen,i*ledWidth,0,ledWidth,yHeadroom);
					} else {
						g.FillRectangle(usedBrush,i*(ledWidth+1),0,ledWidth,yHeadroom);
					}
				}
			}
		}

		public int Value {
			get { return val; }
			set {
				// Value is clamped to 0..numLEDs, so setting 25 on a 20-LED bar stores 20.
				// Invalidate then schedules the repaint.
				if(value>numLEDs)
					val = numLEDs;
				else if(value<0)
					val = 0;
				else
					val = value;
				Invalidate();
			}
		}
		public float LowIntensity {
			get { return lowIntensity; }
			set { lowIntensity = value; }
		}
		public float MidIntensity {
			get { return midIntensity; }
			set { midIntensity = value; }
		}
		public float MaxIntensity {
			get { return maxIntensity; }
			set { maxIntensity = value; }
		}
		public Brush LowIntensityBrush {
			get { return lowIntensityBrush; }
			set { lowIntensityBrush = value; }
		}
		public Brush LowIntensityBrushLight {
			get { return lowIntensityBrushLight; }
			set { lowIntensityBrushLight = value; }
		}
		public Brush MidIntensityBrush {
			get { return midIntensityBrush; }
			set { midIntensityBrush = value; }
		}
		public Brush MidIntensityBrushLight {
			get { return midIntensityBrushLight; }
			set { midIntensityBrushLight = value; }
		}
		public Brush MaxIntensityBrush {
			get { return maxIntensityBrush; }
			set { maxIntensityBrush = value; }
		}
		public Brush MaxIntensityBrushLight {
			get { return maxIntensityBrushLight; }
			set { maxIntensityBrushLight = value; }
		}
	}
}
