using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using Gdk;
using Gtk;
using Gtk.DotNet;
using Key = Gdk.Key;
using Image = System.Drawing.Image;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using Bitmap = System.Drawing.Bitmap;


namespace Wavelet_Tracker {
	/// <summary>
	/// Grid editor for pattern and arrangement tracks, drawn with System.Drawing using one cached
	/// bitmap per cell. Both scrollbars hold fractions 0..1 of the row or column count, not pixel
	/// offsets.
	/// </summary>
	public class PatternEditor : VBox {
		/// <summary>
		/// Space between columns in the GUI
		/// </summary>
		private const int gapX = 5;
		/// <summary>
		/// Space between rows in the GUI
		/// </summary>
		private const int gapY = 3;
		/// <summary>
		/// Used to scroll the row index and headers with data
		/// </summary>
		public const int HEADER_ROWS = 3;
		
		/// <summary>
		/// Integer value for an 'empty' number.
		/// Should really be a negative integer for all grids
		/// for consistency.
		/// </summary>
		public const int VALUE_EMPTY = -1;
		/// <summary>
		/// Sring value for empty number.
		/// </summary>
		public const string VALUE_EMPTY_P = "";
		/// <summary>
		/// Integer value for a 'backspace' number.
		/// Should really be a negative integer for all grids
		/// for consistency.
		/// </summary>
		public const int VALUE_BACKSPACE = -2;
		/// <summary>
		/// String value for a 'backspace' number.
		/// </summary>
		public const string VALUE_BACKSPACE_P = "#SPECIALBACKSPACESTRING#";
		/// <summary>
		/// Integer value for an 'insert' number.
		/// Should really be a negative integer for all grids
		/// for consistency.
		/// </summary>
		public const int VALUE_INSERT = -3;
		/// <summary>
		/// String value for an 'insert' number.
		/// </summary>		
		public const string VALUE_INSERT_P = "#SPECIALINSERTSTRING#";
		/// <summary>
		/// Note-off code produced by the grave and tilde keys in a note column. Like the other
		/// negative codes, it is handled separately from real note numbers.
		/// </summary>
		public const int VALUE_OFF = -4;
		
		
		/// <summary>
		/// For caching
		/// </summary>
		private const int MAX_CACHE_AGE = 300000000;
		/// <summary>
		/// For caching.
		/// </summary>
		private const int MAX_CACHE_SIZE = 5000;
		
		/// <summary>
		/// For scrolling table horizontally out of view
		/// </summary>
		public HScrollbar hScrollBar;
		/// <summary>
		/// For scrolling the table vertically out of view
		/// </summary>
		VScrollbar vScrollBar;
		
		/// <summary>
		/// Window to display the right click context menu.
		/// </summary>
		public Dialog menuWindow;
		
		/// <summary>
		/// DrawingArea used to draw the GUI
		/// </summary>
		DrawingArea canvas;
		
		/// <summary>
		/// The X position of the cursor.
		/// </summary>
		private int cursorPosX = 0;
		/// <summary>
		/// The Y position of the cursor.
		/// </summary>
		private int cursorPosY = 0;
		/// <summary>
		/// Position of the cursor within the current cell.
		/// </summary>
		private int digitPos = 0;
		/// <summary>
		/// How many rows are in this table.
		/// </summary>
		private int rowCount = 0;
		/// <summary>
		/// The time signature of this table
		/// Used to draw gui nice.
		/// </summary>
		public int timeSig = 4;
		/// <summary>
		/// The time signature of the 'bars' in this table.
		/// Used to draw gui nice.
		/// </summary>
		public int barSig = 4;
		/// <summary>
		/// Time signature accent beat
		/// </summary>
		public int accentBeat = 2;
		/// <summary>
		/// Index of row which starts the jamming loop.
		/// </summary>
		public int startMarker = -1;
		/// <summary>
		/// Index of row which ends the jamming loop.
		/// </summary>
		public int endMarker = -1;
		/// <summary>
		/// Index of row currently selected.
		/// </summary>
		private int selectedRow = -1;
		/// <summary>
		/// Is this table an arrangement table?
		/// Used to draw the correct thing if so.
		/// </summary>
		public bool isArrangementEditor = true;
		/// <summary>
		/// Index of row which is highlighted
		/// </summary>
		private int highlightedRow = -1;
			
		/// <summary>
		/// Width of a character in pixels.
		/// </summary>
		private int fontWidth = 9; // px
		/// <summary>
		/// Height of a character in pixels
		/// </summary>
		private int fontHeight = 14;
		
		/// <summary>
		/// List of PatternEditorColumns to be displayed by the table.
		/// </summary>
		private ArrayList columns = new ArrayList();
		/// <summary>
		/// Pen to draw cursor's rectangle.
		/// </summary>
		private Pen penCursor = new Pen(Color.FromArgb(250, 0, 0));
		/// <summary>
		/// Colour for pens.
		/// </summary>
		private Color lineColor = Color.FromArgb(255,0,255);
		/// <summary>
		/// Colour for text.
		/// </summary>
		private Brush fontBrush = new SolidBrush(Color.FromArgb(000, 000, 000));
		/// <summary>
		/// Colour for background.
		/// </summary>
		private Brush backBrush = new SolidBrush(Color.FromArgb(130, 130, 155));
		/// <summary>
		/// Colour of a row by default
		/// </summary>
		private Brush rowBrushNormal = new SolidBrush(Color.FromArgb(170, 170, 170));
		/// <summary>
		/// Colour of a row of an accented beat
		/// </summary>
		private Brush rowBrushAccent = new SolidBrush(Color.FromArgb(200, 200, 200));
		/// <summary>
		/// Colour of a row of a bar start
		/// </summary>
		private Brush rowBrushBar = new SolidBrush(Color.FromArgb(150, 150, 220));
		/// <summary>
		/// Colour of a row of a section start
		/// </summary>
		private Brush rowBrushSection = new SolidBrush(Color.FromArgb(200, 200, 250));
		/// <summary>
		/// Colour of a row when 'highlighted' programatically.
		/// Used to show current pattern row
		/// </summary>
		private Brush rowBrushHI = new SolidBrush(Color.FromArgb(220, 220, 180));
		/// <summary>
		/// Colour of start marker row
		/// </summary>
		private Brush rowBrushStartMarker = new SolidBrush(Color.FromArgb(000, 250, 000));
		/// <summary>
		/// Colour of end marker row
		/// </summary>
		private Brush rowBrushEndMarker = new SolidBrush(Color.FromArgb(250, 000, 000));
		/// <summary>
		/// Colour of selected rows
		/// </summary>
		private Brush selectionBrush = new SolidBrush(Color.FromArgb(250, 150, 150));
		
		/// <summary>
		/// Is the left mouse button held down over the table?
		/// </summary>
		private bool mouseDown;
		/// <summary>
		/// First column of the selection.
		/// </summary>
		private int selectionStartX;
		/// <summary>
		/// First row of the selection.
		/// </summary>
		private int selectionStartY;
		/// <summary>
		/// Last column of the selection.
		/// </summary>
		private int selectionEndX;
		/// <summary>
		/// Last row of the selection.
		/// </summary>
		private int selectionEndY;
		/// <summary>
		/// Last known mouse x position.
		/// </summary>
		private int mouseX;
		/// <summary>
		/// Last known mouse y position.
		/// </summary>
		private int mouseY;
		/// <summary>
		/// Is a shift key held down?
		/// </summary>
		private bool shiftDown;
		/// <summary>
		/// Is a control key held down?
		/// </summary>
		private bool controlDown;
		/// <summary>
		/// Editing tools available through control key shortcuts.
		/// </summary>
		private EditingTool[] editingTools;
		/// <summary>
		/// Octave used when entering notes.
		/// </summary>
		public int octave;
		/// <summary>
		/// Cached images of the column headers.
		/// </summary>
		private Image[] headerImages;
		/// <summary>
		/// Cached image of the row index.
		/// </summary>
		private Image rowIndexImage;
		/// <summary>
		/// Cached images of the table cells.
		/// </summary>
		private CacheImage[,] rowDataImages;
		
		/// <summary>
		/// Event to be called when table data is changed
		/// </summary>
		public event DataChangedEventHandler DataChanged;
		public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);
		
		/// <summary>
		/// Method to call after a piece of table data is changed
		/// </summary>
		/// <param name="e">Event arguments about changed data</param>
		protected virtual void OnDataChanged (DataChangedEventArgs e) {
			if (DataChanged != null) DataChanged (this, e);
		}
		
		/// <summary>
		/// Event to be called when a column is changed.
		/// Used, for example, to change target machine selected.
		/// </summary>
		public event ColumnChangedEventHandler ColumnChanged;
		public delegate void ColumnChangedEventHandler(object sender, ColumnChangedEventArgs e);
		
		/// <summary>
		/// Method to call whenever a column changes
		/// </summary>
		/// <param name="e">Event arguments about changed column.</param>
		protected virtual void OnColumnChanged (ColumnChangedEventArgs e) {
			if (ColumnChanged != null) ColumnChanged (this, e);
		}
		
		/// <summary>
		/// PatternEditor constructor - called when the program starts.
		/// </summary>
		public PatternEditor() {
			// set mouse selection references
			selectionStartX = -1;
			selectionStartY = -1;
			selectionEndX = -1;
			selectionEndY = -1;
			
			// default to middle octave (of most machines)
			octave = 6;
			
			HBox hBox = new HBox();
			
			// set up all control elements
			canvas = new DrawingArea();
			canvas.CanFocus = true;
			canvas.DoubleBuffered = true;
			
			// set up events
			canvas.AddEvents((int) (EventMask.ButtonPressMask));
			canvas.AddEvents((int) (EventMask.ButtonReleaseMask));
			canvas.AddEvents((int) (EventMask.ScrollMask));
			canvas.AddEvents((int) (EventMask.PointerMotionMask));
			canvas.ButtonPressEvent += new ButtonPressEventHandler(canvas_ButtonPressEvent);
			canvas.ButtonReleaseEvent += new ButtonReleaseEventHandler(canvas_ButtonReleaseEvent);
			canvas.ScrollEvent += new ScrollEventHandler(canvas_ScrollEvent);
			canvas.MotionNotifyEvent += new MotionNotifyEventHandler(canvas_MotionNotifyEvent);
			canvas.ExposeEvent += new ExposeEventHandler(canvas_ExposeEvent);

			// pack table drawing area
			hBox.PackStart(canvas, true, true, 0);
			
			// The value is a fraction of rowCount. An upper bound of 1.1 with a page of 0.1 lets
			// the value reach 1.0.
			Adjustment vAdjust = new Adjustment(0.0, 0.0, 1.1, 0.05, 0.05, 0.1);
			vScrollBar = new VScrollbar(vAdjust);
			vScrollBar.ValueChanged += new EventHandler(scrollBar_ValueChanged);
			hBox.PackStart(vScrollBar, false, true, 0);
			PackStart(hBox, true, true, 0);
			
			Adjustment hAdjust = new Adjustment(0.0, 0.0, 1.1, 0.05, 0.05, 0.10);
			hScrollBar = new HScrollbar(hAdjust);
			hScrollBar.ValueChanged += new EventHandler(scrollBar_ValueChanged);
			PackStart(hScrollBar, false, true, 0);
			
			editingTools = new EditingTool[] {
				new CopyEditingTool(),
				new CutEditingTool(),
				new PasteEditingTool(),
				new InterpolateEditingTool(),
				new TransposeUpEditingTool(),
				new TransposeDownEditingTool(),
				new RandomiseEditingTool(),
				new LogInterpolateEditingTool()
			};
			
			// set properties based on number of columns (= 0)
			headerImages = new Image[0];
			// Both dimensions are zero here. AddColumn and SetRowCount reallocate the array.
			rowDataImages = new CacheImage[columns.Count,rowCount];
		}

		/// <summary>
		/// Repaint when scroll bar is moved.
		/// </summary>
		private void scrollBar_ValueChanged(object sender, EventArgs e) {
			canvas.QueueDraw();
		}

		/// <summary>
		/// Remove all columns and reset image caching.
		/// </summary>
		public void clearColumns() {
			columns.Clear();
			mouseDown = false;
			headerImages = new Image[0];
			// rowCount is kept, so the next AddColumn allocates columns.Count by rowCount again.
			rowDataImages = new CacheImage[0,0];
		}

		/// <summary>
		/// Add a PatternEditorColumn with given format to this table.
		/// </summary>
		/// <param name="format">Column data format.</param>
		/// <param name="digits">Number of digits to display.</param>
		/// <param name="track">EditingTrack to be displayed.</param>
		/// <returns>PatternEditorColumn added.</returns>
		public PatternEditorColumn AddColumn(ColumnFormat format, int digits, EditingTrack track) {		
			// This must run before the column is added, because invalidateCache indexes
			// rowDataImages with the old column count.
			clearRowDataImages();
			
			// dispose of the images properly
			foreach(Image image in headerImages){
				if (image != null)
					image.Dispose();
			}
		
			PatternEditorColumn col = new PatternEditorColumn(track, format, digits, rowCount);
			columns.Add(col);
			
			// Every header slot is null, so all headers are redrawn on the next expose.
			headerImages = new Image[columns.Count];
			for (int i = 0; i < headerImages.Length; i++)
				headerImages[i] = null;
			
			rowDataImages = new CacheImage[columns.Count,rowCount];
			for (int a=0; a<columns.Count; a++) {
				for (int b=0; b<rowCount; b++) {
					rowDataImages[a,b] = null;
				}
			}
			
			return col;
		}
		
		/// <summary>
		/// Reset the row image cache.
		/// </summary>
		private void clearRowDataImages() {
			// Invalidates the whole grid. With no columns or no rows, the -1 bounds make it do
			// nothing.
			invalidateCache(0, 0, columns.Count - 1, rowCount - 1);
			System.GC.Collect();
		}
	
		/// <summary>
		/// Retrieve the column at the cursor.
		/// </summary>
		/// <returns>The PatternEditorColumn at the table cursor</returns>
		public PatternEditorColumn GetCurrentColumn() {
			if(columns.Count == 0 || cursorPosX < 0)
				return null;
			return (PatternEditorColumn) columns[cursorPosX];
		}
		
		/// <summary>
		/// Set the columns highlighted in the table.
		/// </summary>
		/// <param name="column">PatternEditorColumn to highlight</param>
		public void setCurrentColumn(PatternEditorColumn column) {
			int i = columns.IndexOf(column);
			if (i>=0)
				cursorPosX = i;
			this.QueueDraw();
		}
		
		/// <summary>
		/// Returns all the columns in this table.
		/// </summary>
		/// <returns>ArrayList of PatternEditorColumn objects</returns>
		public ArrayList getColumns() {
			return columns;
		}

		/*
		 * Cell (x,y) value accessors
		 */
		
		/// <summary>
		/// Retrieve data in specified cell.
		/// </summary>
		/// <param name="x">X coordinate of the cell.</param>
		/// <param name="y">Y coordinate of the cell.</param>
		/// <returns>Value in the cell.</returns>
		public object GetData(int x, int y) {
			return ((PatternEditorColumn) columns[x]).ColumnData[y];
		}

		/// <summary>
		/// Set the data of the cell specified.
		/// </summary>
		/// <param name="x">X coordinate of the cell.</param>
		/// <param name="y">Y coordinate of the cell.</param>
		/// <param name="val">Value to put in the cell.</param>
		public void SetData(int x, int y, object val) {
			((PatternEditorColumn) columns[x]).ColumnData[y] = val;
			
			// Only this cell's bitmap is dropped. Nothing is queued for redraw here.
			invalidateCache(x, y, x, y);
		}
		
		/// <summary>
		/// Used to 'highlight' whole rows in the table.
		/// Mostly code for ease of GUI use.
		/// </summary>
		/// <param name="rowNum">Row to be highlighted.</param>
		public void highlightRow(int rowNum) {
			if (rowNum < 0 || rowNum >= rowCount)
				return;
			// The old and the new highlighted rows both lose their cached bitmaps so that their
			// colours change.
			if (highlightedRow >= 0 && highlightedRow < rowCount)
				invalidateCache(0, highlightedRow, columns.Count - 1, highlightedRow);
			highlightedRow = rowNum;
			if (highlightedRow >= 0 && highlightedRow < rowCount)
				invalidateCache(0, highlightedRow, columns.Count - 1, highlightedRow);
			this.QueueDraw();
		}		
		
		/// <summary>
		/// Number of rows in the table.
		/// </summary>
		/// <returns>Number of rows.</returns>
		public int numRows() {
			return rowCount;
		}
		
		/// <summary>
		/// Set the number of rows for the table to show.
		/// Also required so the scrollbars are the correct
		/// sizes.
		/// </summary>
		/// <param name="rowCount">Number of rows to have.</param>
		public void SetRowCount(int rowCount) {
			// Each column is padded with its format's empty value up to rowCount. A longer column
			// is trimmed only when rowCount is 0; otherwise its extra data is kept.
			for (int i = 0; i < columns.Count; i++) {
				PatternEditorColumn column = (PatternEditorColumn) columns[i];
				if(rowCount > column.ColumnData.Count) {
					int missingRows = rowCount - column.ColumnData.Count;
					for (int j = 0; j < missingRows; j++) {
						if (column.columnFormat == ColumnFormat.Decimal)
							column.ColumnData.Add(VALUE_EMPTY);
						else if (column.columnFormat == ColumnFormat.Note)
							column.ColumnData.Add(new NoteEvent(0, "Semitone Scale", VALUE_EMPTY, 0));
						else if (column.columnFormat == ColumnFormat.Pattern)
							column.ColumnData.Add(VALUE_EMPTY_P);
						else if (column.columnFormat == ColumnFormat.Switch)
							column.ColumnData.Add(VALUE_EMPTY);
						else
							throw new System.Exception("Format not supported");
					}
				} else if (rowCount == 0) {
					column.ColumnData.Clear();
				}
			}
			// The row index image depends on rowCount, so it is rebuilt on the next expose.
			if(rowIndexImage != null) {
				rowIndexImage.Dispose();
				rowIndexImage = null;
			}
			// This must run before this.rowCount is updated, since it walks the old array with the
			// old row count.
			this.clearRowDataImages();
			rowDataImages = new CacheImage[columns.Count,rowCount];
			for (int a=0; a<columns.Count; a++) {
				for (int b=0; b<rowCount; b++) {
					rowDataImages[a,b] = null;
				}
			}
			this.rowCount = rowCount;
			// markers stay inside the table
			if (startMarker >= rowCount) startMarker = -1;
			if (endMarker >= rowCount) endMarker = -1;
			this.QueueDraw();
		}
		
		/// <summary>
		/// Set the position in the current cell.
		/// Used because cells can have multiple spaces for data
		/// including negative sign, etc.
		/// E.g. Note range -F#4, -8... - 0-127!NOFFMOFF
		/// </summary>
		/// <param name="val">New cell position.</param>
		public void setDigitPos(int val) {
			digitPos = val;
		}
		
		/// <summary>
		/// Send the table cursor the top of its range
		/// i.e. back to the first cell.
		/// </summary>
		public void cursorHome() {
			cursorPosX = 0;
			cursorPosY = 0;
			selectionStartX = -1;
			selectionStartY = -1;
			selectionEndX = -1;
			selectionEndY = -1;
			digitPos = 0;
			// ColumnChanged is raised only when there is a column for the event to carry.
			if (columns.Count > 0)
				this.OnColumnChanged(new ColumnChangedEventArgs(GetCurrentColumn()));
		}
		
		/// <summary>
		/// Moves the table cursor right.
		/// </summary>
		public void MoveCursorRight() {
			if(columns.Count == 0)
				return;
			
			// Called both before and after the move, so a held Shift stretches the selection from
			// the old cell to the new one.
			doShiftCursorSelection();
			
			// Control jumps to the last digit, so the increment below moves on to the next column.
			if (controlDown)
				digitPos = ((PatternEditorColumn) columns[cursorPosX]).NumDigits - 1;
			
			digitPos++;
			if(digitPos >= ((PatternEditorColumn) columns[cursorPosX]).NumDigits) {
				cursorPosX++;
				if(cursorPosX >= columns.Count) {
					// At the last column the cursor stays on that column's last digit.
					cursorPosX = columns.Count - 1;
					digitPos = ((PatternEditorColumn) columns[cursorPosX]).NumDigits - 1;
				} else {
					digitPos = 0;
				}
			}
			
			doShiftCursorSelection();
			this.QueueDraw();
		}
		
		/// <summary>
		/// Moves cursor left.
		/// </summary>
		public void MoveCursorLeft() {
			if(columns.Count == 0)
				return;
			
			doShiftCursorSelection();

			// Control jumps to the first digit, so the decrement below moves to the previous
			// column.
			if (controlDown)
				digitPos = 0;
			
			digitPos--;
			if(digitPos < 0) {
				cursorPosX--;
				if(cursorPosX < 0) {
					cursorPosX = 0;
					digitPos = 0;
				} else {
					digitPos = ((PatternEditorColumn) columns[cursorPosX]).NumDigits - 1;
				}
			}
			
			doShiftCursorSelection();
			
			this.QueueDraw();
		}

		/// <summary>
		/// Moves cursor up a given number of rows.
		/// </summary>
		/// <param name="step">Number of rows to move up.</param>
		public void MoveCursorUp(int step) {
			doShiftCursorSelection();
			cursorPosY = Math.Max(0, cursorPosY - step);
			doShiftCursorSelection();
			
			checkCursorPos();
			
			this.QueueDraw();
		}
		
		/// <summary>
		/// Moves cursor down a given number of rows.
		/// </summary>
		/// <param name="step">Number of rows to move down.</param>
		public void MoveCursorDown(int step) {
			doShiftCursorSelection();
			cursorPosY = Math.Min(rowCount - 1, cursorPosY + step);
			doShiftCursorSelection();
			checkCursorPos();
			this.QueueDraw();
		}
		
		/// <summary>
		/// Updates the shift selection after the cursor has moved.
		/// </summary>
		public void checkCursorPos() {
			doShiftCursorSelection();
		}
		
		/// <summary>
		/// Expand selection while holding down shift.
		/// </summary>
		public void doShiftCursorSelection() {
			// The selection only grows while Shift is held. A negative selectionStartX means there
			// is no selection yet, so one starts at the cursor.
			if (shiftDown) {
				if (selectionStartX < 0) {
					selectionStartX = cursorPosX;
					selectionStartY = cursorPosY;
					selectionEndX = cursorPosX;
					selectionEndY = cursorPosY;
					
				} else {
					// Whichever edge lies on the cursor's side of the end corner is moved to the
					// cursor.
					if(cursorPosX < selectionEndX) {
						selectionStartX = cursorPosX;
						if(cursorPosY < selectionEndY)
							selectionStartY = cursorPosY;
						else
							selectionEndY = cursorPosY;
					} else {
						selectionEndX = cursorPosX;
						if(cursorPosY < selectionEndY)
							selectionStartY = cursorPosY;
						else
							selectionEndY = cursorPosY;
					}
				}
			}
		}
		
		/// <summary>
		/// Method for dealing with keypresses over the table.
		/// </summary>
		/// <param name="evnt">Gdk EventKey with event info in it.</param>
		public void keyPress(EventKey evnt) {
			Key keyCode = evnt.Key;
			
			if (keyCode == Key.Shift_L || keyCode == Key.Shift_R) {
				if (!shiftDown) {
					shiftDown = true;
					// Shift down restarts the selection at the cursor. Only the old start cell is
					// invalidated, and that step does nothing when the old selection was -1.
					invalidateCache(selectionStartX, selectionStartY, 
							selectionStartX, selectionStartY);
					selectionStartX = cursorPosX;
					selectionStartY = cursorPosY;
					selectionEndX = cursorPosX;
					selectionEndY = cursorPosY;
					invalidateCache(selectionStartX, selectionStartY, 
							selectionStartX, selectionStartY);
					this.QueueDraw();
				}
			} else if (keyCode == Key.Control_L || keyCode == Key.Control_R) {
				controlDown = true;
			} else
				processKey(keyCode);
		}
		
		/// <summary>
		/// Method for dealing with when keys are released over the table.
		/// </summary>
		/// <param name="evnt">Gdk.EventKey with event info in it.</param>
		public void keyRelease(EventKey evnt) {
			Key keyCode = evnt.Key;
			
			if (keyCode == Key.Shift_L || keyCode == Key.Shift_R) {
				shiftDown = false;
			}
			if (keyCode == Key.Control_L || keyCode == Key.Control_R) {
				controlDown = false;
			}
		}
		
		/// <summary>
		/// Process given key code to set off edit, etc.
		/// </summary>
		/// <param name="keyCode">Gdk.Key to handle.</param>
		private void processKey(Gdk.Key keyCode) {
			// Every non-modifier key marks the composition as changed, cursor keys included.
			App.shortcuts.setCompositionChanged(true);
			
			// With Control held, handleToolKey takes every key except modifiers, Left and Right.
			// Ctrl+Up therefore shows the unknown command message instead of moving.
			if (this.controlDown) {
				if (this.handleToolKey(keyCode))
					return;
			}
			if (this.handleCursorKey(keyCode))
				return;
			PatternEditorColumn curColumn = this.GetCurrentColumn();
			if (curColumn != null)
				handleEditKey(keyCode, curColumn);
		}
		
		/// <summary>
		/// Edits the cell at the cursor according to the key pressed.
		/// </summary>
		/// <param name="keyCode">Key pressed.</param>
		/// <param name="curColumn">Column at the cursor.</param>
		private void handleEditKey(Gdk.Key keyCode, PatternEditorColumn curColumn) {
			// The cell at the cursor is redrawn even if the key turns out not to be a value.
			this.invalidateCache(cursorPosX, cursorPosY, cursorPosX, cursorPosY);
			if(curColumn.columnFormat == ColumnFormat.Decimal) {
				int newValue;
				if(this.Key2IntDez(keyCode, out newValue)) {
				
					object editedValue = curColumn.SetDigitDez(cursorPosY, digitPos, newValue);
					// The last argument is false only for Insert; Backspace is reported as an
					// ordinary change.
					this.OnDataChanged(new DataChangedEventArgs(cursorPosY, curColumn.trackInfo, curColumn.columnFormat, editedValue, (newValue!=VALUE_INSERT)));
				
					// Insert and Backspace shift the column's data, so the column is reloaded
					// instead of the cursor stepping down.
					if (newValue!=VALUE_INSERT && newValue!=VALUE_BACKSPACE) {
						MoveCursorDown(1);
						return;
					}
					refreshColumn(curColumn);
					QueueDraw();
				}
			} else if(curColumn.columnFormat == ColumnFormat.Pattern) {
				String newValue;
				if(Key2Pat(keyCode, curColumn.trackInfo.trackTarget.parameterName, out newValue)) {
				
					object editedValue = curColumn.setPattern(cursorPosY, newValue);
					this.OnDataChanged(new DataChangedEventArgs(cursorPosY, curColumn.trackInfo, curColumn.columnFormat, editedValue, !(newValue.Equals(VALUE_INSERT_P))));
				
					if (!newValue.Equals(VALUE_INSERT_P) && !newValue.Equals(VALUE_BACKSPACE_P)) {
						MoveCursorDown(1);
						return;
					}
					refreshColumn(curColumn);
					QueueDraw();
				}
			} else if(curColumn.columnFormat == ColumnFormat.Note) {
				int newValue;
				NoteEvent newNoteValue = null;
				// Note cells hold NoteEvent objects. Key2Note may change this one in place when a
				// finetune digit is edited.
				NoteEvent noteValue = (NoteEvent) curColumn.ColumnData[cursorPosY];
				if(Key2Note(keyCode, "Semitone Scale", noteValue, out newValue, out newNoteValue)) {
				
					object editedValue = curColumn.SetNote(cursorPosY, newValue, newNoteValue);
					// Values of -1 or more are a note, an empty cell (-1), or the 1 that Key2Note
					// returns for finetune edits.
					if (newValue >= -1) {
						this.OnDataChanged(new DataChangedEventArgs(cursorPosY, curColumn.trackInfo, curColumn.columnFormat, editedValue, true));
						MoveCursorDown(1);
						return;
					} else {
						this.OnDataChanged(new DataChangedEventArgs(cursorPosY, curColumn.trackInfo, curColumn.columnFormat, editedValue, !(newValue==VALUE_INSERT)));
						// A note-off advances the cursor like a note, but the column is also
						// reloaded.
						if (newValue==VALUE_OFF)
							MoveCursorDown(1);
						refreshColumn(curColumn);
						QueueDraw();
					}
				}
			} else if(curColumn.columnFormat == ColumnFormat.Switch) {
				int newValue;
				if(this.Key2IntDez(keyCode, out newValue)) {
					// Switch cells hold only 0 or 1, so any digit above 1 is stored as 1.
					if (newValue > 1)
						newValue = 1;
					// The last digit is always written, whatever digitPos is.
					object editedValue = curColumn.SetDigitDez(cursorPosY, curColumn.NumDigits-1, newValue);
					this.OnDataChanged(new DataChangedEventArgs(cursorPosY, curColumn.trackInfo, curColumn.columnFormat, editedValue, !(newValue==VALUE_INSERT)));
				
					if (newValue!=VALUE_INSERT && newValue!=VALUE_BACKSPACE) {
						MoveCursorDown(1);
						return;
					}
					refreshColumn(curColumn);
					QueueDraw();
				}
			} else
				throw new System.Exception("Format not supported");
		}
		
		/// <summary>
		/// Redraws colums after command
		/// </summary>
		/// <param name="curColumn">column to redraw</param>
		public void refreshColumn(PatternEditorColumn curColumn) {
			// Reloads the column from the composition. It is cleared to rowCount empty rows, then
			// each stored command is written at its Index row.
			int col = this.columns.IndexOf(curColumn);
			if (col >= 0)
				invalidateCache(col, 0,col, rowCount - 1);
				
			curColumn.clearData(rowCount);
			
			MachineParameter target = curColumn.trackInfo.trackTarget;
			string trackName = curColumn.trackInfo.trackName;
			
			if (curColumn.columnFormat == ColumnFormat.Pattern) {
				System.Collections.ArrayList cueList =
					App.shortcuts.getArrangementTrackCues(target.parameterName, trackName);
				for (int i=0; i<cueList.Count; i++) {
					CompositionNode cue = (CompositionNode) cueList[i];
					// Rows without a cue keep the empty value set by clearData.
					int curIndex = (int) cue.getAttribute("Index");
					string value = (string) cue.getAttribute("Pattern Name");
					SetData(col, curIndex, value);
				}
			} else if (curColumn.columnFormat == ColumnFormat.Decimal) {
				// Tempo tracks on the arrangement root are read from their own track roots, not
				// from Command children.
				if (curColumn.trackInfo.trackRoot == App.shortcuts.getArrangementRoot()) {
					if (trackName.Equals("Tempo TPDB")) {
						CompositionNode tempoTrack = App.shortcuts.getTempoTPDBTrackRoot();
						ArrayList children = tempoTrack.getChildren();
						for (int i = 0; i < children.Count; i++) {
							CompositionNode command = (CompositionNode) children[i];
							int curIndex = (int) command.getAttribute("Index");
							int value = (int) command.getAttribute("Tempo TPDB");
							SetData(col, curIndex, value);
						}
					} else if (trackName.Equals("Tempo BPDM")) {
						CompositionNode tempoTrack = App.shortcuts.getTempoBPDMTrackRoot();
						ArrayList children = tempoTrack.getChildren();
						for (int i = 0; i < children.Count; i++) {
							CompositionNode command = (CompositionNode) children[i];
							int curIndex = (int) command.getAttribute("Index");
							int value = (int) command.getAttribute("Tempo BPDM");
							SetData(col, curIndex, value);
						}
					}
				} else {
					if (target.parameterType == ParameterType.ParameterValue) {
						// All parameters share the track root's commands; only those naming this
						// column's parameter are shown.
						List<CompositionNode> children = curColumn.trackInfo.trackRoot.getChildren("Command");
						foreach (CompositionNode command in children) {
							if (((string) command.getAttribute("Parameter")).Equals(target.parameterName)) {
								int curIndex = (int) command.getAttribute("Index");
								int value = (int) command.getAttribute("Value");
								SetData(col, curIndex, value);
							}
						}
					} else if (target.parameterType == ParameterType.ParameterContinuous) {
						List<CompositionNode> children = curColumn.trackInfo.trackRoot.getChildren("Command");
						foreach (CompositionNode command in children) {
							if (((string) command.getAttribute("Parameter")).Equals(target.parameterName)) {
								int curIndex = (int) command.getAttribute("Index");
								float value = (float) command.getAttribute("Value");
								// Continuous values 0..1 are shown as four digits. 0.5 becomes
								// (int)(0.5 * 9999.9) = 4999, and 1.0 becomes 9999.
								int value2 = (int) (value*9999.9);
								SetData(col, curIndex, value2);
							}
						}
					}
				}
			} else if (target.parameterType == ParameterType.ParameterToggle) {
				List<CompositionNode> children = curColumn.trackInfo.trackRoot.getChildren("Command");
				foreach (CompositionNode command in children) {
					if (((string) command.getAttribute("Parameter")).Equals(target.parameterName)) {
						int curIndex = (int) command.getAttribute("Index");
						bool value = (bool) command.getAttribute("Value");
						// Toggle commands whose Index is past the last row are dropped.
						if (curIndex < rowCount) {
							if(value)
								SetData(col, curIndex, 1);
							else
								SetData(col, curIndex, 0);
						}
					}
				}
			} else if (target.parameterType == ParameterType.ParameterNote) {
				List<CompositionNode> children = curColumn.trackInfo.trackRoot.getChildren("Command");
				foreach (CompositionNode command in children) {
					if (((string) command.getAttribute("Parameter")).Equals(target.parameterName)) {
						int index = (int) command.getAttribute("Index");
						int note = (int) command.getAttribute("Value");
						int finetune = 0;
						// A command without Note Finetune gets a finetune of 0.
						if (command.getAttribute("Note Finetune") != null) {
							 finetune = (int) command.getAttribute("Note Finetune");
						}
						NoteEvent ne = new NoteEvent(0, "Semitone Scale", note, finetune);
						SetData(col, index, ne);
					}
				}
			}
		}
		
		/// <summary>
		/// Method handles all relevant keys for moving the cursor around.
		/// </summary>
		/// <param name="keyCode">Key pressed.</param>
		/// <returns>Bool indicating if key was handled.</returns>
		private bool handleCursorKey(Gdk.Key keyCode) {
			// Tab and Shift+Tab (ISO_Left_Tab) move by whole columns and raise ColumnChanged. They
			// stop at the first and last columns without wrapping.
			if (keyCode == Key.Tab) {
				PatternEditorColumn oldCol = this.GetCurrentColumn();
				int i = this.columns.IndexOf(oldCol);
				if (i == this.columns.Count-1)
					return true;
				this.cursorPosX = i+1;
				this.digitPos = 0;
				this.QueueDraw();
				PatternEditorColumn curCol = this.GetCurrentColumn();
				this.OnColumnChanged(new ColumnChangedEventArgs(curCol));
				
				return true;
			} else if (keyCode == Key.ISO_Left_Tab) {
				PatternEditorColumn oldCol = this.GetCurrentColumn();
				int i = this.columns.IndexOf(oldCol);
				if (i == 0)
					return true;
				this.cursorPosX = i-1;
				this.digitPos = 0;
				this.QueueDraw();
				PatternEditorColumn curCol = this.GetCurrentColumn();
				this.OnColumnChanged(new ColumnChangedEventArgs(curCol));
				return true;
			} else if (keyCode == Key.Left) {
				PatternEditorColumn oldCol = this.GetCurrentColumn();
				this.MoveCursorLeft();
				PatternEditorColumn curCol = this.GetCurrentColumn();
				// ColumnChanged is raised only when the arrow left the column, not when it moved
				// between digits.
				if (oldCol != curCol)
					this.OnColumnChanged(new ColumnChangedEventArgs(curCol));
				return true;
			} else if (keyCode == Key.Right) {
				PatternEditorColumn oldCol = this.GetCurrentColumn();
				this.MoveCursorRight();
				PatternEditorColumn curCol = this.GetCurrentColumn();
				if (oldCol != curCol)
					this.OnColumnChanged(new ColumnChangedEventArgs(curCol));
				return true;
			} else if (keyCode == Key.Up) {
				this.MoveCursorUp(1);
				return true;
			} else if (keyCode == Key.Down) {
				this.MoveCursorDown(1);
				return true;
			} else if (keyCode == Key.Page_Up) {
				this.MoveCursorUp(10);
				return true;
			} else if (keyCode == Key.Page_Down) {
				this.MoveCursorDown(10);
				return true;
			} else
				return false;
		}
		
		/// <summary>
		/// Handles control key shortcuts: markers and editing tools.
		/// </summary>
		/// <param name="keyCode">Key pressed.</param>
		/// <returns>True if the key was taken as a shortcut: a marker, an editing tool or an unknown command.</returns>
		private bool handleToolKey(Gdk.Key keyCode) {
			// Modifiers and Left and Right are passed on, so Ctrl+Left and Ctrl+Right jump whole
			// cells in MoveCursorLeft and MoveCursorRight.
			if (keyCode == Key.Control_L || keyCode == Key.Control_R)
				return false;
			if (keyCode == Key.Shift_L || keyCode == Key.Shift_R)
				return false;
			if (keyCode == Key.Alt_L || keyCode == Key.Alt_R)
				return false;
			if (keyCode == Key.Left || keyCode == Key.Right)
				return false;
			// Keys are matched by their Gdk.Key name, so Ctrl+b sets the start marker but Ctrl+B,
			// named "B", does not.
			string keyName = keyCode.ToString();
			if (keyName.Equals("b")) {
				this.setStartMarker(this.cursorPosY);
				this.QueueDraw();
			} else if (keyName.Equals("e")) {
				this.setEndMarker(this.cursorPosY);
				this.QueueDraw();
			} else {
				// Keypad plus and minus are renamed so that tools whose toolKey is Add or Subtract
				// answer to them.
				if (keyName.Equals("KP_Add"))
					keyName = "Add";
				if (keyName.Equals("KP_Subtract"))
					keyName = "Subtract";
				foreach(EditingTool tool in this.editingTools) {
					if(keyName.Equals(tool.toolKey)) {
						// The selection is normalised so tools get start ≤ end on both axes. With
						// no selection the tool does not run, but the key still counts as handled.
						this.checkSelectionArea();
						if (this.selectionStartX >= 0) {
							EditingTrack[] allTracks = new EditingTrack[this.columns.Count];
							int i = 0;
							foreach (PatternEditorColumn column in this.columns) {
								allTracks[i] = column.trackInfo;
								i++;
							}
							tool.run(this.selectionStartX, this.selectionStartY, this.selectionEndX,
									this.selectionEndY, allTracks);
							// Tools change the tracks directly, so every column is reloaded from
							// the composition afterwards.
							foreach (PatternEditorColumn column in this.columns)
								this.refreshColumn(column);
							this.QueueDraw();
						}
						return true;
					}
				}
				string message = "Unknown command: "+keyName+"\n\nSupported Commands: ";
				foreach (EditingTool tool in this.editingTools)
					message += tool.toolKey+"  ";
				App.window.showMessage(message, "Unknown Command");
				// Both modifier flags are reset after the message, so Control and Shift count as
				// released.
				this.controlDown = false;
				this.shiftDown = false;
			}
			return true;
		}
		
		/// <summary>
		/// Translates given key into 'valid' digit if present.
		/// </summary>
		/// <param name="key">Keypressed.</param>
		/// <param name="val">Integer potentially returned</param>
		/// <returns>Bool indicating if key was parseable into integer.</returns>
		private bool Key2IntDez(Gdk.Key key, out int val) {
			switch(key) {
				case Key.space:
					val = VALUE_EMPTY;
					return true;
				case Key.Insert:
					val = VALUE_INSERT;
					return true;
				case Key.BackSpace:
					val = VALUE_BACKSPACE;
					return true;
				case Key.Key_0:
					val = 0;
					return true;
				case Key.Key_1:
					val = 1;
					return true;
				case Key.Key_2:
					val = 2;
					return true;
				case Key.Key_3:
					val = 3;
					return true;
				case Key.Key_4:
					val = 4;
					return true;
				case Key.Key_5:
					val = 5;
					return true;
				case Key.Key_6:
					val = 6;
					return true;
				case Key.Key_7:
					val = 7;
					return true;
				case Key.Key_8:
					val = 8;
					return true;
				case Key.Key_9:
					val = 9;
					return true;
				case Key.Delete:
					val = VALUE_EMPTY;
					return true;
				default:
					val = 0;
					return false;
			}
		}
		
		/// <summary>
		/// Converts given key into correct pattern name
		/// based on key and machine.
		/// </summary>
		/// <param name="key">Key pressed.</param>
		/// <param name="machineName">Name of pattern to use key on.</param>
		/// <param name="sVal">Value returned.</param>
		/// <returns>Bool indicating if key pressed was a pattern key or not.</returns>
		private bool Key2Pat(Gdk.Key key, string machineName, out String sVal) {
			// The number row 1..0 and then Q..Y pick the machine's first 16 patterns. 1 is index
			// 0, 0 is index 9 and Q is index 10.
			int patternIndex = 0;
			switch(key) {
				case Key.space:
					sVal = VALUE_EMPTY_P;
					return true;
				case Key.Delete:
					sVal = VALUE_EMPTY_P;
					return true;
				case Key.BackSpace:
					sVal = VALUE_BACKSPACE_P;
					return true;
				case Key.Insert:
					sVal = VALUE_INSERT_P;
					return true;
				case Key.Key_1:
					patternIndex = 0;
					break;
				case Key.Key_2:
					patternIndex = 1;
					break;
				case Key.Key_3:
					patternIndex = 2;
					break;
				case Key.Key_4:
					patternIndex = 3;
					break;
				case Key.Key_5:
					patternIndex = 4;
					break;
				case Key.Key_6:
					patternIndex = 5;
					break;
				case Key.Key_7:
					patternIndex = 6;
					break;
				case Key.Key_8:
					patternIndex = 7;
					break;
				case Key.Key_9:
					patternIndex = 8;
					break;
				case Key.Key_0:
					patternIndex = 9;
					break;
				case Key.Q:
				case Key.q:
					patternIndex = 10;
					break;
				case Key.W:
				case Key.w:
					patternIndex = 11;
					break;
				case Key.E:
				case Key.e:
					patternIndex = 12;
					break;
				case Key.R:
				case Key.r:
					patternIndex = 13;
					break;
				case Key.T:
				case Key.t:
					patternIndex = 14;
					break;
				case Key.Y:
				case Key.y:
					patternIndex = 15;
					break;
				default:					
					sVal = "[ERROR]";	
					return false;
			}
			// When the index is past the machine's pattern count, or no shortcuts are available,
			// the key gives no value.
			if (machineName != null && App.shortcuts != null) {
				ArrayList list = App.shortcuts.getPatterns(machineName);
				if (patternIndex >= list.Count) {
					sVal = "[ERROR]";	
					return false;
				}
				sVal = (string) ((CompositionNode) list[patternIndex]).getAttribute("Pattern Name");
				return true;
				
			}
			sVal = "Not Supported";
			return false;
		}
		
		/// <summary>
		/// Converts given key to note.
		/// </summary>
		/// <param name="key">Key pressed.</param>
		/// <param name="scaleName">Name of scale to use.</param>
		/// <param name="currVal">Current cell value to give context to parsing.</param>
		/// <param name="val">Value returned.</param>
		/// <param name="noteVal">NoteEvent returned.</param>
		/// <returns>Bool indicating if key pressed produced a value.</returns>
		private bool Key2Note(Gdk.Key key, 
					String scaleName, NoteEvent currVal,
					out int val, out NoteEvent noteVal) {
			// The first registered scale definition supplies the key map and octave size.
			ScaleDefinition scaleDef = (ScaleDefinition) ScaleDefinition.registeredDefs[0];
			noteVal = null;
			switch(key) {
				case Key.space:
					val = VALUE_EMPTY;
					return true;
				case Key.Delete:
					val = VALUE_EMPTY;
					return true;
				case Key.BackSpace:
					val = VALUE_BACKSPACE;
					return true;
				case Key.Insert:
					val = VALUE_INSERT;
					return true;
				default:
					// Digit positions 0-1 are the note name, 2-3 the octave tens and units, 4 the
					// finetune sign, and 5-6 the finetune tens and units. Positions 2-6 act only
					// on an existing note above 0.
					if(digitPos < 2) {
						if (key == Key.grave || key == Key.asciitilde) {
							val = VALUE_OFF;
							return true;
						}
						for(int i = 0; i < scaleDef.keyMapping.Length; i++) {
							if(key.ToString().ToUpper().Equals(scaleDef.keyMapping[i].ToUpper())) {
								val = i;
								// With 12 notes per octave, key index 0 at octave 6 gives 72 plus
								// that key's map offset.
								val += octave * scaleDef.notesPerOctave;
								val += scaleDef.keyMapOffsets[i];
								// A note at or above the scale's maximum still sets val, but the
								// key is reported as giving no value.
								return val < scaleDef.getMaxNote();
							}
						}
					} else if(digitPos == 2 && currVal != null && currVal.note > 0) {
						int octaveTens;
						if(Key2IntDez(key, out octaveTens)) {
							val = currVal.note;
							// Only the octave tens are replaced. Note 75 at 12 per octave is
							// octave 6, step 3; typing 1 gives octave 16, which is note 195.
							int oct = val / scaleDef.notesPerOctave;
							int n = val % scaleDef.notesPerOctave;
							
							int octaveUnits = oct % 10;							
							oct = octaveTens * 10 + octaveUnits;
							val = oct * scaleDef.notesPerOctave + n;
							return val < scaleDef.getMaxNote();
						}
					} else if(digitPos == 3 && currVal != null && currVal.note > 0) { 
						int octaveUnits;
						if(Key2IntDez(key, out octaveUnits)) {
							val = currVal.note;
							int oct = val / scaleDef.notesPerOctave;
							int n = val % scaleDef.notesPerOctave;
							
							int octaveTens = oct / 10; 
							oct = octaveTens * 10 + octaveUnits;
							val = oct * scaleDef.notesPerOctave + n;
							return val < scaleDef.getMaxNote();
						}
					} else if(digitPos == 4 && currVal != null && currVal.note > 0) {
						if(key.Equals(Key.plus) || key.Equals(Key.minus)) {
							int fineTune = currVal.fineTune;
							// Plus and minus both flip the sign, so a finetune of 0 stays 0. The
							// returned val of 1 makes the caller treat this as a regular value and
							// step down.
							currVal.fineTune = -fineTune;
							noteVal = currVal;
							val = 1;
							return true;
						}
					} else if(digitPos == 5 && currVal != null && currVal.note > 0) {
						int tens;
						if(this.Key2IntDez(key, out tens)) {
							int fineTune = currVal.fineTune;
							// The new digit takes the sign of the current finetune. -23 with tens
							// 5 gives -50 + -3 = -53.
							if (fineTune < 0)
								tens = -tens;
							int units = fineTune % 10;
							fineTune = tens*10+units;
							currVal.fineTune = fineTune;
							noteVal = currVal;
							val = 1;
							return true;
						}
					} else if(digitPos == 6 && currVal != null && currVal.note > 0) {
						int units;
						if(this.Key2IntDez(key, out units)) {
							int fineTune = currVal.fineTune;
							if (fineTune < 0)
								units = -units;
							// -23 with units 7 gives -20 + -7 = -27.
							int tens = fineTune/10;
							fineTune = units + (tens*10);
							currVal.fineTune = fineTune;
							noteVal = currVal;
							val = 1;
							return true;
						}
					}
					val = -1;
					return false;
			}
		}

		/// <summary>
		/// Builds the context menu for the table and shows it.
		/// </summary>
		/// <param name="e">Mouse button event that requested the menu.</param>
		private void contextMenu_Popup (EventButton e) {
			ArrayList menu = new ArrayList();
			if (isArrangementEditor) {
				menu.Add (new ContextMenuItem("Set start marker", new EventHandler(this.setStartMarkerClicked)));
				menu.Add (new ContextMenuItem("Set end marker", new EventHandler(this.setEndMarkerClicked)));
				menu.Add (new ContextMenuItem("Rename this track", new EventHandler(this.renameArrangementTrackClicked)));
				menu.Add (new ContextMenuItem("Delete this track", new EventHandler(this.deleteArrangementTrackClicked)));
			} else {
				menu.Add (new ContextMenuItem("Rename this track", new EventHandler(this.renamePatternTrackClicked)));
				menu.Add (new ContextMenuItem("Delete this track", new EventHandler(this.deletePatternTrackClicked)));
			}
			showMenu(menu, e);
		}

		/// <summary>
		/// Make given context menu pop up where mouse is.
		/// </summary>
		/// <param name="menu">A precreated ArrayList of ContextMenuItems (should be built using PatternEditor.contextMenu_Popup</param>
		/// <param name="e">Gdk.EventButton, mouse position to pop up context menu at.</param>
		private void showMenu(ArrayList menu, EventButton e) {
			if( menuWindow != null )
				menuWindow.Destroy();
			// Only one context menu exists at a time; menuClosed clears the reference.
			menuWindow = new ContextMenu(menu, (GtkWindow)App.window.getWindowHandle(), new EventHandler(menuClosed), e);
		}
		
		/// <summary>
		/// Forgets the context menu once it is closed.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void menuClosed (object o, EventArgs e) {
			this.menuWindow = null;
		}

		/// <summary>
		/// Sets the start marker at the row where the context menu was opened.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void setStartMarkerClicked (object o, EventArgs e) {
			int y = ContextMenu.mouseY;
			// The row is taken from where ContextMenu recorded the click. Clicks below the table
			// clamp to the last row, and a header click gives -1, which clears the marker.
			this.setStartMarker(Math.Min(this.getRowFromMouseCursor(y), rowCount - 1));
		}
		
		/// <summary>
		/// Sets the end marker at the row where the context menu was opened.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void setEndMarkerClicked (object o, EventArgs e) {
			int y = ContextMenu.mouseY;
			this.setEndMarker(Math.Min(this.getRowFromMouseCursor(y), rowCount - 1));
		}
		
		/// <summary>
		/// Renames the arrangement track under the context menu.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void renameArrangementTrackClicked (object o, EventArgs e) {
			int curCol;
			int curDigit;
			// Only the column index is used; the column and digit outputs are discarded.
			int trackIndex = this.getColumnFromMouseCursor(ContextMenu.mouseX, out curCol, out curDigit);
			PatternEditorColumn column = (PatternEditorColumn) columns[trackIndex];
			EditingTrack track = column.trackInfo;
			RenameSomethingDialog dialog = new RenameSomethingDialog("Track", track.trackName);
			dialog.Destroy();
			// entityName is read after the dialog is destroyed. An unchanged name writes nothing
			// and skips the refresh.
			if (!dialog.entityName.Equals(track.trackName)) {
				track.trackRoot.setAttribute("Track Name", dialog.entityName);
				App.window.arrangementEditorRefresh();
			}
		}
		
		/// <summary>
		/// Deletes the arrangement track under the context menu after confirmation.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void deleteArrangementTrackClicked (object o, EventArgs e) {
			int curCol;
			int curDigit;
			int trackIndex = this.getColumnFromMouseCursor(ContextMenu.mouseX, out curCol, out curDigit);
			PatternEditorColumn column = (PatternEditorColumn) columns[trackIndex];
			EditingTrack track = column.trackInfo;
			if (App.window.showQuestion("Are you sure you want to delete the track '" + track.trackTarget.parameterName + " : " + track.trackName + "'?", "Confirm deletion")) {
				// Arrangement tracks live under the first Machine Commands child of the pattern
				// definition.
				List<CompositionNode> patterns = track.patternDef.getChildren("Machine Commands");
				CompositionNode pattern = patterns[0];
				pattern.removeChild(track.trackRoot);
				App.window.arrangementEditorRefresh();
			}
		}
		
		/// <summary>
		/// Renames the pattern track under the context menu.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void renamePatternTrackClicked (object o, EventArgs e) {
			int curCol;
			int curDigit;
			int trackIndex = this.getColumnFromMouseCursor(ContextMenu.mouseX, out curCol, out curDigit);
			PatternEditorColumn column = (PatternEditorColumn) columns[trackIndex];
			EditingTrack track = column.trackInfo;
			// Tracks of global parameters cannot be renamed or deleted from a pattern.
			if (track.trackTarget.parameterGroup == ParameterGroup.Global)
				return;
			RenameSomethingDialog dialog = new RenameSomethingDialog("Track", track.trackName);
			dialog.Destroy();
			if (!dialog.entityName.Equals(track.trackName)) {
				track.trackRoot.setAttribute("TrackName", dialog.entityName);
				App.window.patternEditorRefresh();
			}
		}
		
		/// <summary>
		/// Deletes the pattern track under the context menu after confirmation.
		/// </summary>
		/// <param name="o">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void deletePatternTrackClicked (object o, EventArgs e) {
			int curCol;
			int curDigit;
			int trackIndex = this.getColumnFromMouseCursor(ContextMenu.mouseX, out curCol, out curDigit);
			PatternEditorColumn column = (PatternEditorColumn) columns[trackIndex];
			EditingTrack track = column.trackInfo;
			if (track.trackTarget.parameterGroup == ParameterGroup.Global)
				return;
			if (App.window.showQuestion("Are you sure you want to delete the track '" + track.trackTarget.parameterName + " : " + track.trackName + "'?", "Confirm deletion")) {
				track.patternDef.removeChild(track.trackRoot);
				App.window.patternEditorRefresh();
			}
		}

		/// <summary>
		/// Sets marker for top of looping section of song.
		/// </summary>
		/// <param name="markerPos">Row to set start marker to.</param>
		private void setStartMarker(int markerPos) {
			// The start marker must stay above the end marker. Setting the same row again clears
			// it, and a row at or below the end marker clears both markers.
			if (startMarker >= 0)
				invalidateCache(0, startMarker, columns.Count - 1, startMarker);
			if(startMarker == markerPos)
				startMarker = -1;
			else {
				if(endMarker >= 0) {
					if(markerPos >= endMarker) {
						// startMarker is cleared before setEndMarker(-1) is called, so that call
						// sees no start marker and does not call back here.
						startMarker = -1;
						this.setEndMarker(-1);
					} else {
						startMarker = markerPos;
					}
				} else {
					startMarker = markerPos;
				}
			}
			if (startMarker >= 0)
				invalidateCache(0, startMarker, columns.Count - 1, startMarker);
			this.QueueDraw();
		}

		/// <summary>
		/// Sets marker for bottom of looping section of song.
		/// </summary>
		/// <param name="markerPos">Row to set end marker to.</param>
		private void setEndMarker(int markerPos) {
			if (endMarker >= 0)
				invalidateCache(0, endMarker, columns.Count - 1, endMarker);
			if(endMarker == markerPos)
				endMarker = -1;
			else {
				if(startMarker >= 0) {
					if(markerPos <= startMarker) {
						// This is called while endMarker still holds its old row. -1 is below that
						// row, so setStartMarker only clears the start and does not call back.
						this.setStartMarker(-1);
						endMarker = -1;
					} else {
						endMarker = markerPos;
					}
				} else {
					endMarker = markerPos;
				}
			}
			if (endMarker >= 0)
				invalidateCache(0, endMarker, columns.Count - 1, endMarker);
			this.QueueDraw();
		}

		/*
		 * Mouse Events
		 */
		
		/// <summary>
		/// Use mouse to set cursor on table for editing.
		/// Enables marquee selection for cutting etc.
		/// </summary>
		/// <param name="o">Gtk.Object which generated this event.</param>
		/// <param name="args">Event Arguments</param>
		private void canvas_ButtonPressEvent(object o, ButtonPressEventArgs args) {
			EventButton e = args.Event;
			if(e.Button == 1) { // left button
				// A click on an empty table is swallowed, because the code below assumes a current
				// column exists.
				if(columns.Count == 0) {
					args.RetVal = true;
					return;
				}
				mouseDown = true;
				// An existing selection loses its cached highlight. With Shift held and no
				// selection, one starts at the cursor before the cursor moves.
				if (selectionStartX >= 0) {
					invalidateCache(selectionStartX, selectionStartY, 
							selectionEndX, selectionEndY);
				} else if(this.shiftDown) {
					selectionStartX = cursorPosX;
					selectionEndX = cursorPosX;
					selectionStartY = cursorPosY;
					selectionEndY = cursorPosY;
				}
				PatternEditorColumn oldColumn = this.GetCurrentColumn();
				this.moveCursorToMouse((int) e.X, (int) e.Y);
				// Shift-click stretches the selection to include the clicked cell; a plain click
				// drops the selection.
				if(this.shiftDown) {
					if(cursorPosX < selectionStartX)
						selectionStartX = cursorPosX;
					if(cursorPosX  > selectionEndX)
						selectionEndX = cursorPosX;
					
					if(cursorPosY < selectionStartY)
						selectionStartY = cursorPosY;
					if(cursorPosY > selectionEndY)
						selectionEndY = cursorPosY;
				} else {
					selectionStartX = -1;
					selectionStartY = -1;
					selectionEndX = -1;
					selectionEndY = -1;
				}
				this.checkSelectionArea();
				invalidateCache(selectionStartX, selectionStartY, 
						selectionEndX, selectionEndY);
				this.QueueDraw();
				PatternEditorColumn newColumn = this.GetCurrentColumn();
				// ColumnChanged is raised only when the clicked column belongs to a different
				// track root.
				if (oldColumn.trackInfo.trackRoot != newColumn.trackInfo.trackRoot)
					OnColumnChanged(new ColumnChangedEventArgs(newColumn));
			} else if(e.Button == 3) { // right button
				this.contextMenu_Popup(e);
			}
			args.RetVal = true;
		}

		/// <summary>
		/// Simplifies mouse 'drag' selection coodinates.
		/// Ensures xmin &lt; xmax etc.
		/// </summary>
		private void checkSelectionArea() {
			if(selectionStartX < 0 || selectionStartY < 0 || selectionEndX < 0 || selectionEndY < 0) {
				selectionStartX = -1;
				selectionStartY = -1;
				selectionEndX = -1;
				selectionEndY = -1;
			}
			if (selectionStartX > selectionEndX) {
				int t = selectionEndX;
				selectionEndX = selectionStartX;
				selectionStartX = t;
			}
			if (selectionStartY > selectionEndY) {
				int t = selectionEndY;
				selectionEndY = selectionStartY;
				selectionStartY = t;
			}
		}
		
		/// <summary>
		/// Middle button selects a row in the arrangement, any other
		/// button ends mouse selection.
		/// </summary>
		/// <param name="o">Gtk.Object which generated the event.</param>
		/// <param name="args">Event Arguments</param>
		private void canvas_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args) {
			EventButton e = args.Event;
			// A middle-button release only records selectedRow and leaves mouseDown unchanged.
			if(e.Button == 2 && isArrangementEditor) { // middle button
				this.selectedRow = this.getRowFromMouseCursor((int) e.Y);
			} else {
				mouseDown = false;
			}
		}

		/// <summary>
		/// If mouse is dragged update selection to be between 
		/// 'pressed' and 'released' points.
		/// </summary>
		/// <param name="o">Gtk.Object which generated the event.</param>
		/// <param name="args">Event Arguments (Gdk.Event)</param>
		private void canvas_MotionNotifyEvent(object o, MotionNotifyEventArgs args) {
			EventMotion e = args.Event;
			mouseX = (int)e.X;
			mouseY = (int)e.Y;
			// Dragging grows the selection to cover every cell the cursor passes. It never shrinks
			// until the next press.
			if(mouseDown) {
				moveCursorToMouse((int)e.X, (int)e.Y);
				if (selectionStartX >= 0) {
					invalidateCache(selectionStartX, selectionStartY,
							selectionEndX, selectionEndY);
				} else {
					selectionStartX = cursorPosX;
					selectionEndX = cursorPosX;
					selectionStartY = cursorPosY;
					selectionEndY = cursorPosY;
				}
				
				if(cursorPosX < selectionStartX)
					selectionStartX = cursorPosX;
				if(cursorPosX  > selectionEndX)
					selectionEndX = cursorPosX;
				
				if(cursorPosY < selectionStartY)
					selectionStartY = cursorPosY;
				if(cursorPosY > selectionEndY)
					selectionEndY = cursorPosY;
				invalidateCache(selectionStartX, selectionStartY,
						selectionEndX, selectionEndY);
				canvas.QueueDraw();
			}
		}
		
		/// <summary>
		/// Scrolls the table vertically with the mouse wheel.
		/// </summary>
		/// <param name="o">Gtk.Object which generated the event.</param>
		/// <param name="args">Event Arguments</param>
		private void canvas_ScrollEvent(object o, ScrollEventArgs args) {
			EventScroll e = args.Event;
			// One wheel notch scrolls 20 rows, expressed as a fraction of the row count. With 64
			// rows that is 0.3125.
			double step = 20.0 / rowCount;
			if(e.Direction == ScrollDirection.Down) {
				vScrollBar.Value = Math.Min(1.0, vScrollBar.Value + step);
			} else if(e.Direction == ScrollDirection.Up) {
				vScrollBar.Value = Math.Max(0.0, vScrollBar.Value - step);
			}
		}

		/// <summary>
		/// Moves table cursor to mouse position.
		/// </summary>
		/// <param name="mouseX">X Coordinate of mouse.</param>
		/// <param name="mouseY">Y Coordinate of mouse.</param>
		/// <returns>Always 0.</returns>
		private int moveCursorToMouse(int mouseX, int mouseY) {
		    this.cursorPosY = this.getRowFromMouseCursor(mouseY);
			
			// A header click gives row -1, which is below the fraction and is moved to the first
			// visible row.
			if (cursorPosY < vScrollBar.Value)
				cursorPosY = (int) (vScrollBar.Value * rowCount);
			
			if(cursorPosY >= rowCount)
				cursorPosY = rowCount - 1;
				
			// Writes the column and digit position straight into the cursor fields.
			this.getColumnFromMouseCursor(mouseX, out this.cursorPosX, out this.digitPos);
			
			canvas.QueueDraw();
			return 0;
		}

		/// <summary>
		/// Calculates the screen position of the cursor rectangle.
		/// </summary>
		/// <param name="cX">Cursor column.</param>
		/// <param name="cY">Cursor row.</param>
		/// <param name="dPos">Digit position within the cell.</param>
		/// <param name="x">Screen x position, -10 if not visible.</param>
		/// <param name="y">Screen y position, -10 if not visible.</param>
		private void CalcCursorPos (int cX, int cY, int dPos,
				out float x, out float y) {
			// Follows the same layout as canvas_ExposeEvent: the row index indent plus one
			// character, then NumDigits characters and gapX per column from the first visible
			// column.
			int width = this.calcColIndent()+fontWidth; // indent since row number is drawn on the left
			int fCol = (int)(hScrollBar.Value*columns.Count);
			int fRow = (int)(vScrollBar.Value*rowCount);
			for (int i=(int)(hScrollBar.Value*columns.Count); i<cX && i<columns.Count; i++)
				width += ((PatternEditorColumn) columns[i]).NumDigits*fontWidth+gapX;
			// Cells scrolled off to the left or above are parked at -10, outside the canvas.
			if (cX>=fCol && cY>=fRow) {
				x = width+fontWidth*dPos;
				// Row 5 with the view at row 0 is drawn at y = (5 + 3) * 14 + 3 = 115.
				y = (cY-fRow+HEADER_ROWS)*fontHeight+gapY;
			} else {
				x = -10;
				y = -10;
			}
		}
		
		/// <summary>
		/// Gets the index of the row at a given mouse y position
		/// </summary>
		/// <param name="mouseY">Mouse y position</param>
		/// <returns>Index of row at mouse position</returns>
		private int getRowFromMouseCursor(int mouseY) {
			if (mouseY/fontHeight < HEADER_ROWS)
				return -1;
			// At scroll 0, y 70 gives 70 / 14 = 5, and subtracting 3 header rows gives row 2.
			return (int)(vScrollBar.Value*rowCount)+mouseY/fontHeight-HEADER_ROWS;
		}
		
		/// <summary>
		/// Gets the column and digit position at a given mouse x position
		/// </summary>
		/// <param name="mouseX">Mouse x position</param>
		/// <param name="cursorX">Column index in pattern table</param>
		/// <param name="dPos">Digit position within the column</param>
		/// <returns>Column index in pattern table</returns>
		private int getColumnFromMouseCursor(int mouseX, out int cursorX, out int dPos) {
			cursorX = (int) (this.hScrollBar.Value * this.columns.Count);
			dPos = 0;
			// Walks right one character at a time from the first visible column, skipping gapX
			// between columns. Past the last column it stops on that column's last digit.
			float steps = mouseX;
			steps -= this.calcColIndent() + this.fontWidth;
			while(steps > this.fontWidth) {
				dPos++;
				if(dPos == ((PatternEditorColumn) this.columns[cursorX]).NumDigits) {
					if(cursorX < this.columns.Count - 1) {
						dPos = 0;
						cursorX++;
						steps -= gapX;
					} else {
						dPos--;
						steps = 0;
					}
				}
				steps -= this.fontWidth;
			}
		    return cursorX;
		}
		
		/// <summary>
		/// Calculates indent needed to show row index in table.
		/// </summary>
		private int calcColIndent() {
			int rows = this.rowCount;
			int numDigits = 1; // there's always at least one digit
			// Digits needed for the highest index, rowCount-1. 64 rows gives 2 and 1000 rows gives
			// 3.
			while(rows > 10) {
				rows /= 10;
				numDigits++;
			}
			return this.fontWidth*numDigits;
		}

		/// <summary>
		/// Handles drawing the GUI
		/// </summary>
		/// <param name="o">Gtk.Object which raised this event</param>
		/// <param name="args">Event Arguments (Gtk.ExposeEventArgs)</param>
		private void canvas_ExposeEvent(object o, ExposeEventArgs args) {
			Gdk.Window drawWindow = canvas.GdkWindow;
			Gdk.Rectangle extents = canvas.Allocation;
			
			// Draws with System.Drawing onto the GDK window through Gtk.DotNet. The graphics
			// object is disposed at the end of the expose.
			System.Drawing.Graphics g = Gtk.DotNet.Graphics.FromDrawable(drawWindow);
			g.CompositingQuality = CompositingQuality.HighSpeed;
			
			g.FillRectangle(backBrush, 0, 0, extents.Width, extents.Height);			
			int width = this.calcColIndent(); // indent since row number is drawn on the left			
			int headerY = HEADER_ROWS * fontHeight; // indent since header flows above the rows (Instrument, machine name which etc.)			
			g.FillRectangle(rowBrushNormal, 0, 0, width, headerY);			
			// The first visible row comes from the scroll fraction; 0.25 of 64 rows is row 16.
			int firstRow = (int)(vScrollBar.Value*this.numRows());
			int lastRow = Math.Min(firstRow+extents.Height/fontHeight, rowCount);
			int numRows = lastRow-firstRow;			
			int firstCol = (int) (hScrollBar.Value*columns.Count);
			int totalWidth = width+fontWidth;
			
			if (rowIndexImage == null)
				rowIndexImage = this.drawRowIndex(width);			
			int lastCol = firstCol;
			// Columns are added until the canvas width is used. lastCol ends one past the last
			// column that fits.
			while(lastCol < columns.Count && totalWidth < extents.Width) {
				PatternEditorColumn column =
					(PatternEditorColumn) columns[lastCol];
				int curColWidth = column.NumDigits*fontWidth+gapX;
				totalWidth += curColWidth;
				lastCol++;
			}
			
			int numCached = 0;
			// One timestamp is used for the whole expose, so every cell drawn now gets the same
			// lastUsed.
			long currTicks = DateTime.Now.Ticks;
			
			for (int i=0; i<this.columns.Count; i++) {
				Image im = headerImages[i];
				PatternEditorColumn column = (PatternEditorColumn) columns[i];
				// Headers are drawn once per column and kept until AddColumn resets them.
				if (im == null)
					headerImages[i] = this.drawHeader(headerY, column);
				
				for (int j=0; j<this.rowCount; j++) {
					CacheImage cImg = rowDataImages[i,j];
					if (cImg != null)
						numCached++;
				}
				
			}
			
			long cutOff = MAX_CACHE_AGE;
			// One eviction pass always runs, and up to ten run while more than MAX_CACHE_SIZE
			// cells are cached. lastUsed holds DateTime ticks of 100 ns, so the first pass drops
			// cells older than 30 s, the second older than 27 s, and so on.
			for (int i=0; numCached > MAX_CACHE_SIZE && i<10 || i<1; i++) {
				for (int a=0; a<this.columns.Count; a++) {
					for (int b=0; b<this.rowCount; b++) {
						CacheImage cImg = rowDataImages[a,b];
						if (cImg != null && cImg.lastUsed < currTicks-cutOff) {
							this.invalidateCache(a, b, a, b);
							numCached--;
						}
					}
				}
				cutOff = (long)(cutOff*0.9);
			}
			
			RectangleF dstRec = new RectangleF(0, headerY+gapY,
					width, numRows*fontHeight);
			RectangleF srcRec = new RectangleF(0, firstRow*fontHeight,
					width, numRows*fontHeight);
			// Copies the visible strip out of the full-height row index image.
			g.DrawImage(rowIndexImage, dstRec, srcRec, GraphicsUnit.Pixel);
			
			int curX = width+fontWidth;
			// lastCol is included, so one more column than fits is drawn and clipped at the edge.
			for (int i=firstCol; i<=lastCol && i<columns.Count; i++) {
				int numDigits = ((PatternEditorColumn) columns[i]).NumDigits;
				int columnWidth = numDigits*fontWidth+gapX;
				Image headerImage = headerImages[i];
				g.DrawImageUnscaled(headerImage, curX, 0);				
				// lastRow is included, so a partly visible row at the bottom is still filled.
				for (int j=firstRow; j<=lastRow && j<rowCount; j++) {
					
					CacheImage current = rowDataImages[i,j];
					if (current == null) {
						rowDataImages[i,j] =
							this.drawRowData(j, (PatternEditorColumn) columns[i]);
						current = rowDataImages[i,j];
					}
					g.DrawImageUnscaled(current.image, curX, headerY+(j-firstRow)*fontHeight+gapY);
					// Refreshes the timestamp that the eviction above compares against.
					current.lastUsed = currTicks;
				}
				curX += columnWidth;
			}
			
			float cursorX;
			float cursorY = 0;
			this.CalcCursorPos(this.cursorPosX, this.cursorPosY,
					this.digitPos, out cursorX, out cursorY);
			
			g.DrawRectangle(penCursor, cursorX, cursorY, fontWidth, fontHeight);
			g.Dispose();
			
			// This seems to have helped redrawing the table when
			// selecting a piano roll machine (many different draws can be called on the
			// pattern editor very quickly)
			System.Threading.Thread.Sleep(5);
		}
		
		/// <summary>
		/// Create an image cell of pattern editor data
		/// </summary>
		/// <param name="y">Row to draw.</param>
		/// <param name="column">Column to draw.</param>
		/// <returns>CacheImage with pattern data.</returns>
		private CacheImage drawRowData(int y, PatternEditorColumn column) {
			int width = column.NumDigits*fontWidth;
			CacheImage frame = new CacheImage();
			Image image = new Bitmap(width, fontHeight);
			Graphics g2 = Graphics.FromImage(image);
			// The colour depends on the highlight, selection and markers. Any change to those must
			// invalidate the affected cells, or stale colours stay cached.
			Brush brush = this.GetBrushColorFromRow(y, this.columns.IndexOf(column));
			g2.FillRectangle(brush, 0, 0, width, fontHeight);
			
			String val = column.GetRowString(y);
			System.Drawing.Font f = new System.Drawing.Font("", 9f);
			for(int i = 0; i < column.NumDigits; i++) {
				// GetRowString must return at least NumDigits characters. '.' and space are left
				// blank.
				char ch = val[i];
				if(ch == '.' || ch == ' ')
					continue;
				g2.DrawString(ch.ToString(), f, this.fontBrush, i*fontWidth, 0);
			}
			f.Dispose();
			g2.Dispose();
			frame.image = image;
			// lastUsed 0 counts as old, but the expose loop sets the current time right after
			// drawing.
			frame.lastUsed = 0;
			return frame;
		}

		/// <summary>
		/// Creates an image to act as column headers for the pattern table
		/// </summary>
		/// <param name="headerY">y offset where the table will go</param>
		/// <param name="column">Column to create the headers</param>
		/// <returns>An image of the column header</returns>
		private Image drawHeader(int headerY, PatternEditorColumn column) {
			int width = column.NumDigits*fontWidth;
			// The header is HEADER_ROWS text rows tall.
			Image image = new Bitmap(width, headerY);
			Graphics g2 = Graphics.FromImage(image);
			
			RectangleF dstRec = new RectangleF(0, 0, width, headerY);
			
			g2.FillRectangle(rowBrushNormal, 0, 0, width, headerY);
			System.Drawing.Font f = new System.Drawing.Font("", 7.0F);
			g2.DrawString(column.trackInfo.trackTarget+" : "+
					column.trackInfo.trackName,
					f, fontBrush, dstRec);
			f.Dispose();
			g2.Dispose();
			return image;
		}
		
		/// <summary>
		/// Creates an image for the left-hand side row index
		/// </summary>
		/// <param name="width">The width of the index image</param>
		/// <returns>An image of the row index.</returns>
		private Image drawRowIndex(int width) {
			
			// Covers every row, so scrolling only changes which strip of it is copied.
			int height = this.rowCount*fontHeight;
			
			// image can't have height 0!
			if (height < 1) height = 1;
			
			Image image = new Bitmap(width, height);
			Graphics g2 = Graphics.FromImage(image);
			System.Drawing.Font f = new System.Drawing.Font("", 9.0F);
			
			for (int i=0; i<rowCount; i++) {
				// Column -1 never matches the highlight or a real selection, but it still gets
				// marker and beat colours.
				Brush brush = GetBrushColorFromRow(i, -1);
				g2.FillRectangle(brush, 0, i*fontHeight, width, fontHeight);
				g2.DrawString(i.ToString(), f, fontBrush, 0, i*fontHeight);
			}
			f.Dispose();
			g2.Dispose();
			return image;
		}
		
		/// <summary>
		/// Determines given the current row and column which
		/// brush colour to use.
		/// </summary>
		/// <remarks>Brush colours are shown in the member declarations at the top.</remarks>
		/// <param name="row">Row to colour.</param>
		/// <param name="col">Column to colour.</param>
		/// <returns>Brush colour to use.</returns>
		private Brush GetBrushColorFromRow(int row, int col) {
			//Colours for special rows
			if (row == highlightedRow && col >= 0) {
				// Highlight takes precedence over selection, and selection over markers. Markers
				// are coloured only in the arrangement editor.
				return rowBrushHI;
			}
			else if(col >= selectionStartX && col <= selectionEndX
					&& row >= selectionStartY && row <= selectionEndY) {
				return selectionBrush;
			}
			else if(row == startMarker && isArrangementEditor) {
				return rowBrushStartMarker;
			} else if(row == endMarker && isArrangementEditor) {
				return rowBrushEndMarker;
			}
			//Colours for normal beats - bar, section, normal, accented.
			if (timeSig <= 0) 
				timeSig = 4;
			// With timeSig 4 and barSig 4, row 16 is a section start, row 4 a bar start, and row 2
			// an accent.
			if(row % timeSig == 0) {
				if(row % (timeSig * barSig) == 0)
					return rowBrushSection;
				return rowBrushBar;
			} else if(row % timeSig == accentBeat)
				return rowBrushAccent;
			return rowBrushNormal;
		}
		
		/// <summary>
		/// Reset the cache images of a given row and column.
		/// </summary>
		/// <param name="startX">Starting column for reset.</param>
		/// <param name="startY">Starting row for reset.</param>
		/// <param name="endX">Ending column for reset.</param>
		/// <param name="endY">Ending row for reset.</param>
		private void invalidateCache(int startX, int startY, int endX, int endY) {
			// Any negative bound means there is no range, which makes the -1 "no selection" and
			// empty-table calls do nothing. The bounds are inclusive.
			if (startX < 0 || startY < 0 || endX < 0 || endY < 0)
				return;
			for (int i=startX; i<=endX; i++) {
				for (int j=startY; j<=endY; j++) {
					CacheImage curImage = rowDataImages[i,j];
					if (curImage != null) {
						curImage.image.Dispose();
						rowDataImages[i,j] = null;
					}
				}
			}
		}
	}
}
