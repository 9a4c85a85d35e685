/*
 * Draws one machine as a box on the wiring canvas and handles the mouse for it: dragging the title
 * moves the box, and dragging between jacks adds wires. Paint turns the node's stored 0..1
 * position into canvas pixels and blits a cached bitmap. drawImage renders that bitmap with the
 * name in the middle half and the jacks in the outer quarters, and records the jack rectangles
 * that the handlers and getInputPos/getOutputPos hit-test against. The handlers read the pointer
 * from the owning editor and set its shared cancelEvent flag once they claim an event. Hover,
 * selection and mute changes call invalidateImage so the next Paint re-renders the jack colours.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Wavelet_Tracker {
	public class WiringBox : WiringWidget {

		private CompositionNode machineDef;
		private string machineName;

		/// <summary>
		/// These are the playback machine's connections at the last render, and their indices match
		/// inputAreas and outputAreas.
		/// </summary>
		private MachineConnection[] inputs;
		private MachineConnection[] outputs;

		private Gdk.Rectangle boxArea;
		private Gdk.Rectangle textArea;
		private Gdk.Rectangle inputArea;
		private Gdk.Rectangle outputArea;
		private Gdk.Rectangle[] inputAreas;
		private Gdk.Rectangle[] outputAreas;

		/// <summary>
		/// Hover and selection decide jack colours in drawJack and which wire MouseUp adds.
		/// </summary>
		private MachineConnection hoveringOutput;
		private Gdk.Rectangle hoverOutputArea;
		private MachineConnection hoveringInput;
		private Gdk.Rectangle hoverInputArea;
		private MachineConnection selectedOutput;
		private MachineConnection selectedInput;

		/// <summary>
		/// The box's top-left corner on the canvas from the last Paint. Handlers subtract it to
		/// make pointer coordinates box-relative.
		/// </summary>
		private int currXPos;
		private int currYPos;

		private Image boxImage;

		private Brush boxBrush(MachineLimitations limitations) {
			return new SolidBrush(getBoxColour(limitations));
		}
		/// <summary>
		/// Returns a new brush at roughly 70% of the box colour, each channel truncated, so
		/// (220,140,140) gives about (154,98,98). The caller disposes it.
		/// </summary>
		private Brush backBrush(MachineLimitations limitations) {
			Color col = getBoxColour(limitations);
			Color darker = Color.FromArgb((byte)(col.R*0.7f),(byte)(col.G*0.7f),(byte)(col.B*0.7f));
			return new SolidBrush(darker);
		}
		/// <summary>
		/// Flags are compared as whole combinations, not bit by bit. DCOffset with Envelopes
		/// therefore matches only the last test, and any combination not listed falls through to
		/// magenta.
		/// </summary>
		private Color getBoxColour(MachineLimitations limitations) {
			if(limitations==(MachineLimitations.DCOffset | MachineLimitations.Dependent | MachineLimitations.Envelopes))
				return Color.FromArgb(255,255,0);
			if(limitations==(MachineLimitations.None))
				return Color.FromArgb(220,140,140);
			if(limitations==(MachineLimitations.DCOffset | MachineLimitations.Dependent))
				return Color.FromArgb(160,100,100);
			if(limitations==(MachineLimitations.DCOffset))
				return Color.FromArgb(140,220,140);
			if(limitations==(MachineLimitations.Dependent | MachineLimitations.Envelopes))
				return Color.FromArgb(100,160,100);
			if(limitations==(MachineLimitations.Dependent))
				return Color.FromArgb(140,140,220);
			if(limitations==(MachineLimitations.Envelopes))
				return Color.FromArgb(100,100,160);
			if(limitations==(MachineLimitations.DCOffset | MachineLimitations.Envelopes))
				return Color.FromArgb(100,160,160);
			return Color.FromArgb(255,0,255);
		}

		/// <summary>
		/// These shared brushes live as long as the box, so unlike those from boxBrush and
		/// backBrush they are not disposed after drawing.
		/// </summary>
		private Brush mboxBrush = new SolidBrush(Color.FromArgb(130,130,130));
		private Brush mbackBrush = new SolidBrush(Color.FromArgb(90,90,90));
		private Brush jackBrush = new SolidBrush(Color.FromArgb(60,60,60));
		private Brush mjackBrush = new SolidBrush(Color.FromArgb(160,60,60));
		private Brush workBrush = new SolidBrush(Color.FromArgb(220,220,60));
		private Brush hoverBrush = new SolidBrush(Color.FromArgb(180,180,60));
		private Brush muteBrush = new SolidBrush(Color.FromArgb(220,80,80));

		public WiringBox(CompositionNode def, WiringEditor creator) {
			this.machineDef = def;
			this.owner = creator;

			this.isBeingDragged = false;

			this.boxImage = null;
		}

		public override void Paint(Graphics g, Gdk.Rectangle area) {
			machineName = (string)machineDef.getAttribute("Machine Name");
			CompositionNode position = machineDef.getChild("Position");
			bool isMasterMachine = (bool)machineDef.getAttribute("Master");

			float xPos = (float)position.getAttribute("X Pos");
			float yPos = (float)position.getAttribute("Y Pos");

			// Scroll is subtracted in fraction units before scaling. A machine at 0.5, with no
			// scroll, zoom 1 and an 800-pixel area, lands at x 400. It then moves left by half the
			// box width so the box is centred on its position.
			xPos -= owner.hScroll();
			yPos -= owner.vScroll();
			
			currXPos = (int)(xPos*area.Width*owner.zoom);
			currYPos = (int)(yPos*area.Height*owner.zoom);

			currXPos -= owner.machXSize/2;
			currYPos -= owner.machYSize/2;

			// The bitmap is rebuilt only when it is missing or the editor's box size has changed.
			// Any other state change must call invalidateImage to show.
			if(boxImage==null 					||
					boxImage.Width!=owner.machXSize ||
					boxImage.Height!=owner.machYSize) {

				invalidateImage();
				boxImage = drawImage(isMasterMachine,owner.machXSize,owner.machYSize);
			}

			g.DrawImageUnscaled(boxImage,currXPos,currYPos,owner.machXSize,owner.machYSize);
		}

		private Image drawImage(bool isMasterMachine, int xSize, int ySize) {
			// The left quarter holds the inputs, the middle half the name, and the right quarter,
			// one pixel wider, the outputs.
			boxArea = new Gdk.Rectangle(0,0,xSize,ySize);
			inputArea = new Gdk.Rectangle(0,0,owner.machXSize/4,ySize);
			textArea = new Gdk.Rectangle(xSize/4,0,xSize/2,ySize);
			outputArea = new Gdk.Rectangle(3*xSize/4,0,xSize/4+1,ySize);

			Image image = new Bitmap(boxArea.Width,boxArea.Height);

			Graphics g = Graphics.FromImage(image);

			//find our machine for reflection properties
			MachinePlaybackBase m = App.audio.findMachineReflection(machineName);

			//is it a machine?
			if(m!=null) {
				// Without a matching playback machine the bitmap stays blank and the jack arrays
				// are not rebuilt. Master machines use the fixed grey brushes and other machines a
				// colour from their limitations. Only the freshly made brushes are disposed.
				Brush brush = isMasterMachine ? mboxBrush : boxBrush(m.machineLimitations);
				g.FillRectangle(brush,0,0,boxArea.Width,boxArea.Height);
				Brush back = isMasterMachine ? mbackBrush : backBrush(m.machineLimitations);
				g.FillRectangle(back,0,0,inputArea.Width,inputArea.Height);
				g.FillRectangle(back,inputArea.Width+textArea.Width,0,outputArea.Width,outputArea.Height);
				if(!isMasterMachine) {
					brush.Dispose();
					back.Dispose();
				}
				if(App.window!=null) {
					App.window.recommendedFontSize();
				}

				System.Drawing.StringFormat f = new System.Drawing.StringFormat();
				f.LineAlignment = System.Drawing.StringAlignment.Center;
				f.Alignment = System.Drawing.StringAlignment.Center;
				using(System.Drawing.Font font = new System.Drawing.Font("",9))
				using(Brush text = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0,0,0)))
					g.DrawString(machineName,font,text,new System.Drawing.RectangleF(inputArea.Width,0,textArea.Width,textArea.Height),f);
				f.Dispose();

				//draw our input jack areas
				inputs = m.inputs;
				inputAreas = new Gdk.Rectangle[inputs.Length];
				int numXBoxes = 1;
				int numYBoxes = 2;
				// The grid starts at 1 column by 2 rows and grows until it has a cell for each
				// connection. It adds a column only when rows exceed columns by more than one, so
				// 5 inputs go 1x2, 1x3, 2x3.
				while(numXBoxes*numYBoxes<inputs.Length) {
					if(numYBoxes-1>numXBoxes)
						++numXBoxes;
					else
						++numYBoxes;
				}
				// One pixel is held back so the last column and row stay inside the area.
				float xSizeOfBox = (float)(inputArea.Width-1)/(float)(numXBoxes);
				float ySizeOfBox = (float)(inputArea.Height-1)/(float)(numYBoxes);
				int connNum = 0;
				// Cells fill column by column, top to bottom, and spare cells stay empty. The
				// rectangle stored for each connection is what hit-testing uses later.
				for(int xVal=0; xVal<numXBoxes; ++xVal) {
					float xFrom = 0.0f + xSizeOfBox*xVal;
					float xTo = xFrom + xSizeOfBox;
					for(int yVal=0; yVal<numYBoxes; ++yVal) {
						float yFrom = 0.0f + ySizeOfBox*yVal;
						float yTo = yFrom + ySizeOfBox;
						if(connNum<inputs.Length) {
							Gdk.Rectangle rect = new Gdk.Rectangle((int)xFrom,(int)yFrom,(int)(xTo-xFrom),(int)(yTo-yFrom));
							MachineConnection c = inputs[connNum];
							drawJack(g,rect,c);
							inputAreas[connNum] = rect;
							++connNum;
						}
					}
				}

				//draw our output jack areas
				outputs = m.outputs;
				outputAreas = new Gdk.Rectangle[outputs.Length];
				numXBoxes = 1;
				numYBoxes = 2;
				while(numXBoxes*numYBoxes<outputs.Length) {
					if(numYBoxes-1>numXBoxes)
						++numXBoxes;
					else
						++numYBoxes;
				}
				xSizeOfBox = (float)(outputArea.Width-1)/(float)(numXBoxes);
				ySizeOfBox = (float)(outputArea.Height-1)/(float)(numYBoxes);
				connNum = 0;
				for(int xVal=0; xVal<numXBoxes; ++xVal) {
					// Outputs use the same grid as the inputs, offset to start after the input and
					// name areas.
					float xFrom = inputArea.Width+textArea.Width+xSizeOfBox*xVal;
					float xTo = xFrom + xSizeOfBox;
					for(int yVal=0; yVal<numYBoxes; ++yVal) {
						float yFrom = 0.0f + ySizeOfBox*yVal;
						float yTo = yFrom + ySizeOfBox;
						if(connNum<outputs.Length) {
							Gdk.Rectangle rect = new Gdk.Rectangle((int)xFrom,(int)yFrom,(int)(xTo-xFrom),(int)(yTo-yFrom));
							MachineConnection c = outputs[connNum];
							drawJack(g,rect,c);
							outputAreas[connNum] = rect;
							++connNum;
						}
					}
				}
			}
			g.Dispose();
			return image;
		}
		/// <summary>
		/// Disposing and clearing the cached bitmap makes the next Paint call drawImage again.
		/// </summary>
		private void invalidateImage() {
			if(boxImage!=null) {
				boxImage.Dispose();
				boxImage = null;
			}
		}

		private void drawJack(Graphics g, Gdk.Rectangle r, MachineConnection jack) {
			Brush brushToUse;
			// A muted machine shows every jack red; otherwise hover comes first, then selection,
			// then the dark default. A hovered jack uses the brighter workBrush while a wire
			// source is being dragged.
			if((bool)machineDef.getAttribute("Muted"))
				brushToUse = muteBrush;
			else if(jack==hoveringInput || jack==hoveringOutput) {
				if(owner.newWireSource==null)
					brushToUse = hoverBrush;
				else
					brushToUse = workBrush;
			} else if(jack==selectedInput || jack==selectedOutput) {
				brushToUse = workBrush;
			} else
				brushToUse = jackBrush;
			g.FillEllipse(brushToUse,r.Left,r.Top,r.Width,r.Height);
		}
		public override void MouseDown() {
			// Pointer position relative to this box, matching the stored area and jack rectangles.
			int x = owner.mouseX-currXPos;
			int y = owner.mouseY-currYPos;

			//check to see if we've moved the machine, or other option
			if(textArea.Contains(x,y) && !owner.cancelEvent) {
				isBeingDragged = true;
				MouseMove();
			}

			//check to see if we're starting a wiring from an output jack
			if(hoveringOutput!=null) {
				selectedOutput = hoveringOutput;
				// A press on an output jack makes this box the wire source. The wire is drawn from
				// the jack's centre in canvas pixels.
				owner.newWireSource = this;
				owner.wireDrawPoint = new Point(currXPos + hoverOutputArea.X + hoverOutputArea.Width/2, currYPos + hoverOutputArea.Y + hoverOutputArea.Height/2);
				MouseMove();
			}

			//check to see if we're starting a wiring from an input jack
			if(hoveringInput!=null) {
				selectedInput = hoveringInput;
				owner.newWireDest = this;
				owner.wireDrawPoint = new Point(currXPos + hoverInputArea.X + hoverInputArea.Width/2, currYPos + hoverInputArea.Y + hoverInputArea.Height/2);
				MouseMove();
			}
		}
		public override void MouseUp(bool secondary) {
			// A secondary release only drops the selected jacks and leaves the drag state as it
			// is.
			if(secondary) {
				selectedOutput = null;
				selectedInput = null;
				return;
			}
			isBeingDragged = false;
			//check to see if we're making a wiring connection
			if(hoveringInput!=null && owner.newWireSource!=null) {
				// Releasing over an input while another box is the source adds a wire from that
				// box's selected output to this input. The next check handles a drag that started
				// at an input.
				App.shortcuts.addWire(((WiringBox)owner.newWireSource).machineName,((WiringBox)owner.newWireSource).selectedOutput.name,machineName,hoveringInput.name);
				owner.doUpdateRefresh = true;
			}
			if(hoveringOutput!=null && owner.newWireDest!=null) {
				App.shortcuts.addWire(machineName,hoveringOutput.name,((WiringBox)owner.newWireDest).machineName,((WiringBox)owner.newWireDest).selectedInput.name);
				owner.doUpdateRefresh = true;
			}
			// The refresh runs whenever the editor's doUpdateRefresh flag is set, whether by the
			// lines above or elsewhere.
			if(owner.doUpdateRefresh)
				App.compositionChangedRefresh();
			invalidateImage();
			owner.QueueDraw();
		}
		public override void MouseMove() {
			int x = owner.mouseX - currXPos;
			int y = owner.mouseY - currYPos;

			//check to see if input/output boxes exist
			if(inputAreas==null)
				return;

			// This reverses the mapping in Paint but without the half-box offset, so the box's
			// centre follows the pointer. The result is clamped to 0..1 and stored on the node.
			if(isBeingDragged) {
				//update our position in the main box
				float xPos = owner.mouseX/(owner.width*owner.zoom);
				float yPos = owner.mouseY/(owner.height*owner.zoom);

				xPos += owner.hScroll();
				yPos += owner.vScroll();

				float minVal = 0.0f;
				if(xPos>1.0f) xPos = 1.0f;
				if(xPos<minVal) xPos = minVal;
				if(yPos>1.0f) yPos = 1.0f;
				if(yPos<minVal) yPos = minVal;

				CompositionNode position = machineDef.getChild("Position");
				position.setAttribute("X Pos",xPos);
				position.setAttribute("Y Pos",yPos);

				// Claiming the event here stops the jack tests below from reacting during a drag.
				owner.cancelEvent = true;
				owner.QueueDraw();
			}

			//check to see if we're hovering over an input or output
			MachineConnection oldHoveringInput = hoveringInput;
			hoveringInput = null;
			// Only the first jack under the pointer claims the event. While a wire is being
			// dragged from an input, no input is marked as hovered.
			for(int i=0; i<inputAreas.Length; ++i) {
				if(inputAreas[i].Contains(x,y) && !owner.cancelEvent) {
					owner.cancelEvent = true;
					if(owner.newWireDest==null) {
						owner.tooltipText = inputs[i].name;
						owner.tooltipLoc = getInputPos(inputs[i].name);
						hoverInputArea = inputAreas[i];
						hoveringInput = inputs[i];
					}
				}
			}
			// Jack colours are baked into the cached bitmap, so a hover change forces a re-render.
			if(hoveringInput!=oldHoveringInput) {
				if(hoveringInput==null)
					owner.tooltipText = null;
				invalidateImage();
				owner.QueueDraw();
			}
			MachineConnection oldHoveringOutput = hoveringOutput;
			hoveringOutput = null;
			for(int i=0; i<outputAreas.Length; ++i) {
				if(outputAreas[i].Contains(x,y) && !owner.cancelEvent) {
					owner.cancelEvent = true;
					if(owner.newWireSource==null) {
						owner.tooltipText = outputs[i].name;
						owner.tooltipLoc = getOutputPos(outputs[i].name);
						hoverOutputArea = outputAreas[i];
						hoveringOutput = outputs[i];
					}
				}
			}
			if(hoveringOutput!=oldHoveringOutput) {
				if(hoveringOutput==null)
					owner.tooltipText = null;
				invalidateImage();
				owner.QueueDraw();
			}
			// While a jack is selected, the bitmap is re-rendered on every move.
			if(selectedOutput!=null || selectedInput!=null) {
				invalidateImage();
				owner.QueueDraw();
			}
				
		}
		public override void DoubleClick() {
			int x = owner.mouseX-currXPos;
			int y = owner.mouseY-currYPos;

			//open the machine window if we're doubleclicking the title
			if(textArea.Contains(x,y) && !owner.cancelEvent) {
				owner.cancelEvent = true;
				App.window.openMachineWindow(machineName);
			}
		}
		public override void getMenu(ArrayList menu) {
			int x = owner.mouseX-currXPos;
			int y = owner.mouseY-currYPos;

			// The box entries set cancelEvent first. The connection hint below is then added only
			// when a jack in that column is hovered or selected, or when the box entries were
			// skipped.
			if(boxArea.Contains(x,y) && !owner.cancelEvent) {
				menu.Add(new ContextMenuItem("Properties",new EventHandler(handleProperties)));
				menu.Add(new ContextMenuItem("Rename",new EventHandler(handleRename)));
				menu.Add(new ContextMenuItem("Delete",new EventHandler(handleDelete)));
				ContextMenuItem master = new ContextMenuItem("Master",new EventHandler(handleMaster));
				master.ticked = (bool)machineDef.getAttribute("Master");
				menu.Add(master);
				ContextMenuItem mute = new ContextMenuItem("Muted",new EventHandler(handleMuting));
				MachinePlaybackBase m = App.audio.findMachineReflection(machineName);
				mute.ticked = m.isMuted;
				menu.Add(mute);
				owner.cancelEvent = true;
			}
			if(inputArea.Contains(x,y)) {
				if(!owner.cancelEvent || hoveringInput!=null || selectedInput!=null) {
					menu.Add(new ContextMenuItem("Left-click drag to make connections",null));
					owner.cancelEvent = true;
				}
			}
			if(outputArea.Contains(x,y)) {
				if(!owner.cancelEvent || hoveringOutput!=null || selectedOutput!=null) {
					menu.Add(new ContextMenuItem("Left-click drag to make connections",null));
					owner.cancelEvent = true;
				}
			}

			// Opening a menu ends any drag and clears the hover state.
			isBeingDragged = false;
			hoveringInput = null;
			hoveringOutput = null;
		}
		public void handleProperties(object sender, EventArgs args) {
			App.window.openMachineWindow(machineName);
		}
		public void handleRename(object sender, EventArgs args) {
			// The rename goes through only when the dialog returns a different name, and the
			// composition is refreshed either way.
			RenameSomethingDialog d = new RenameSomethingDialog("Machine",machineName);
			d.Destroy();
			if(!d.entityName.Equals(machineName))
				App.shortcuts.renameMachine(machineName,d.entityName);
			App.compositionChangedRefresh();
		}
		public void handleDelete(object sender, EventArgs args) {
			App.shortcuts.removeMachine(machineName);
			App.compositionChangedRefresh();
			owner.initialise();
			owner.QueueDraw();
		}
		public void handleMaster(object sender, EventArgs args) {
			if((bool)machineDef.getAttribute("Master"))
				machineDef.setAttribute("Master",false);
			else
				machineDef.setAttribute("Master",true);
			App.compositionChangedRefresh();
			owner.initialise();
		}
		public void handleMuting(object sender, EventArgs args) {
			MachinePlaybackBase m = App.audio.findMachineReflection(machineName);
			// Mute is flipped on the playback machine and copied into the node, which drawJack
			// reads to paint the jacks red.
			m.isMuted = !m.isMuted;
			machineDef.setAttribute("Muted",m.isMuted);
			invalidateImage();
			owner.QueueDraw();
		}

		public bool isMachine(string machineName) {
			return machineName.Equals((string)machineDef.getAttribute("Machine Name"));
		}
		/// <summary>
		/// Returns the jack's centre in canvas pixels from the last Paint and render, so the jack's
		/// index in the machine's inputs must match inputAreas. An unknown name falls back to
		/// boxArea's location, the box-relative origin (0,0).
		/// </summary>
		public Gdk.Point getInputPos(string inputName) {
			MachinePlaybackBase m = App.audio.findMachineReflection(machineName);
			if(m!=null) {
				MachineConnection[] inputs = m.inputs;
				for(int j=0; j<inputs.Length; ++j) {
					if(inputs[j].name.Equals(inputName)) {
						int xPos = inputAreas[j].Location.X + currXPos;
						int yPos = inputAreas[j].Location.Y + currYPos;
						xPos += inputAreas[j].Width/2;
						yPos += inputAreas[j].Height/2;
						return new Gdk.Point(xPos,yPos);
					}
				}
			}
			return boxArea.Location;
		}
		public Gdk.Point getOutputPos(string outputName) {
			MachinePlaybackBase m = App.audio.findMachineReflection(machineName);
			// Without a playback machine this returns the default point; otherwise it works as
			// getInputPos does.
			if(m==null)
				return new Gdk.Point();
			MachineConnection[] outputs = m.outputs;
			for(int j=0; j<outputs.Length; ++j) {
				if(outputs[j].name.Equals(outputName)) {
					int xPos = outputAreas[j].Location.X + currXPos;
					int yPos = outputAreas[j].Location.Y + currYPos;
					xPos += outputAreas[j].Width/2;
					yPos += outputAreas[j].Height/2;
					return new Gdk.Point(xPos,yPos);
				}
			}
			return boxArea.Location;
		}
	}
}
