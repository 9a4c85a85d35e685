/*
 * Builds a Gtk main window and several widgets for a composition editor. GtkWindow lays out a row
 * with a menu, a toolbar, a master volume meter and a volume slider, then a notebook of five
 * editor pages and a row of five status labels. Its timerTick, called repeatedly, pumps WinForms
 * events, shows one pending dialog step per call, and refreshes the labels and meter from values
 * held on App.window. Key events first update the static KeyHandler flags and then go to the
 * active notebook page. EnvelopeEditor draws envelope points and lets the user drag them within
 * ordering limits, and WiringWire paints a wire arrow that supports hover and delete.
 */
using Gdk;
using Gtk;
using Microsoft.Win32;
using System;
using System.Collections;
namespace Wavelet_Tracker{

	/// <summary>
	/// Draws an envelope's points as a polyline with handles and lets the user drag a handle. Each
	/// drag step writes the sample back through writeDataToNode, and a release also refreshes the
	/// owner's controls.
	/// </summary>
	public class EnvelopeEditor:DrawingArea{

		public EnvelopeSample sample;

        /// <summary>
        /// Index of the handle being dragged, or -1 when none; set on press and cleared on release.
        /// </summary>
        int selectedPoint = -1;
		/// <summary>
		/// Hit rectangles for the handles, one per point, filled in by OnExposeEvent and read by
		/// OnButtonPressEvent.
		/// </summary>
		Gdk.Rectangle[] zones;
        EnvelopeSampleEditor owner;

		public EnvelopeEditor( EnvelopeSample sample, EnvelopeSampleEditor owner ) : base(){

            this.sample = sample;
            this.owner = owner;

            // Sized once from numPoints; nothing here resizes it later.
            zones = new Gdk.Rectangle[sample.numPoints];

            DoubleBuffered = true;
			HeightRequest = 100;

			// Without these masks the widget would not receive the press, release and motion
			// events that the drag handlers below rely on.
			Events = EventMask.ButtonPressMask | EventMask.ButtonReleaseMask | EventMask.PointerMotionMask | EventMask.ExposureMask ;
	

		}

		/// <summary>
		/// Paints a black background, a blue frame and a red zero line, then draws each segment
		/// between consecutive points in white with blue 10x10 handles, storing each handle
		/// rectangle in zones.
		/// </summary>
		protected override bool OnExposeEvent( EventExpose evnt ){

			Gdk.Window window = GdkWindow;

			Gdk.Rectangle area = Allocation;

			// Drawing happens on the widget's own GdkWindow in local coordinates, so the
			// allocation's origin is reset to 0,0.
			area.X = 0;
			area.Y = 0;

			Gdk.GC gc = new Gdk.GC( window );
            gc.RgbFgColor = new Gdk.Color( 0, 0, 0 );
			window.DrawRectangle( gc, true, 0, 0, area.Width, area.Height );

            gc.RgbFgColor = new Gdk.Color( 0, 0, 255 );
            window.DrawRectangle( gc, false, 3, 3, area.Width-6, area.Height-6 );

            gc.RgbFgColor = new Gdk.Color( 255, 0, 0 );
            window.DrawLine( gc, 3, area.Height/2, area.Width-6, area.Height/2 );

            // Times are scaled so that sampleTime lands at 1/1.2 of the inner width, which leaves
            // room to drag the last point further out. For example, width 606 and sampleTime 1000
            // give 600/1000/1.2 = 0.5 px per unit, so time 400 is drawn at x 200+3.
            double scaleTime = ( area.Width-6 ) / (double)sample.sampleTime;
            scaleTime = scaleTime / 1.2;
            // Values from -1 to 1 map around the middle line. With height 100, scaleValue is 47,
            // so value 1 gives y 0, value 0 gives 47 and value -1 gives 94, each then shifted by
            // the 3 px inset.
            int scaleValue = ( area.Height-6 ) / 2;
            // Starts at 1 because each pass draws the segment from point i-1 to point i; with
            // fewer than two points, nothing is drawn and zones stays unset.
            for ( int i = 1; i < sample.numPoints; i++ ){

                int x1;
                int y1;
                if ( i > 0 ){
                    x1 = (int)( sample.PAHDSRO_Times[i-1] * scaleTime );
                    y1 = (int)( scaleValue - sample.PAHDSRO_Values[i-1] * scaleValue );
                } else {
                    x1 = 0;
                    y1 = scaleValue;
                }

                int x2 = (int)( sample.PAHDSRO_Times[i] * scaleTime );
                int y2 = (int)( scaleValue - sample.PAHDSRO_Values[i] * scaleValue );

                gc.RgbFgColor = new Gdk.Color( 255, 255, 255 );
                window.DrawLine( gc, x1+3, y1+3, x2+3, y2+3 );

                gc.RgbFgColor = new Gdk.Color( 0, 0, 255 );
                // The first point's handle is placed only on the first pass, and every pass adds
                // the handle of its end point, so each index gets exactly one rectangle.
                if ( i == 1 ){
                    // Handles use the unshifted coordinates minus 2 px, and the stored hit
                    // rectangle is the same one that is drawn.
                    Gdk.Rectangle r1 = new Gdk.Rectangle( x1-2, y1-2, 10, 10 );
                    window.DrawRectangle( gc, true, r1 );
                    zones[i-1] = r1;
                }
                Gdk.Rectangle r2 = new Gdk.Rectangle( x2-2, y2-2, 10, 10 );
                window.DrawRectangle( gc, true, r2 );
                zones[i] = r2;

            }

			return false;
		}

		/// <summary>
		/// Picks the handle under the pointer. If zones overlap, the highest index wins because the
		/// loop does not stop at the first match; a press outside every handle leaves selectedPoint
		/// unchanged.
		/// </summary>
		protected override bool OnButtonPressEvent(EventButton evnt) {

            for ( int i = 0; i < zones.Length; i++ ){
                Gdk.Rectangle r1 = zones[i];
                if ( r1.Contains( (int)evnt.X, (int)evnt.Y ) ){
                    selectedPoint = i;
                }
            }

			return false;
		}

		/// <summary>
		/// If the last point was dragged, its time becomes the new sampleTime, so the next redraw
		/// rescales the whole graph to it. The sample is written and the owner's controls are
		/// refreshed on every release, even when no point was selected.
		/// </summary>
		protected override bool OnButtonReleaseEvent(EventButton evnt) {

            if ( selectedPoint == sample.numPoints-1 ){
                sample.sampleTime = sample.PAHDSRO_Times[selectedPoint];
            }

            selectedPoint = -1;

            sample.writeDataToNode();
            QueueDraw();

            owner.updateControls();
			return false;
		}

		/// <summary>
		/// Turns the pointer position into a time and a value, clamps both, stores them in the
		/// sample arrays and writes them back at once.
		/// </summary>
		protected override bool OnMotionNotifyEvent(EventMotion evnt) {

            if ( selectedPoint >= 0 ){
                double xVal = evnt.X / Allocation.Width;
                double yVal = evnt.Y / Allocation.Height;

                // Reverses the drawing scale without the frame inset: with sampleTime 1000, a
                // pointer at half the width gives 0.5*1000*1.2 = 600.
                double newT = xVal * sample.sampleTime * 1.2;
                if ( newT < 0 ){
                    newT = 0;
                }
                // The first point is pinned to time 0; any other point must stay at least one unit
                // after the point before it.
                if ( selectedPoint >= 1 ){
                    if ( newT <= sample.PAHDSRO_Times[selectedPoint-1] ){
                        newT = sample.PAHDSRO_Times[selectedPoint-1] + 1;
                    }
                } else {
                    newT = 0;
                }
                // Inner points stay at least one unit before the next point, and the last point
                // may move out to 1.2 times sampleTime, the right edge of the drawn range.
                if ( selectedPoint < sample.numPoints-1 ){
                    if ( newT >= sample.PAHDSRO_Times[selectedPoint+1] ){
                        newT = sample.PAHDSRO_Times[selectedPoint+1] - 1;
                    }
                } else  if ( newT > sample.sampleTime * 1.2 ){
                    newT = sample.sampleTime * 1.2;
                }
                sample.PAHDSRO_Times[selectedPoint] = (long)newT;

                // The top edge maps to 1, the middle to 0 and the bottom to -1; for example, yVal
                // 0.25 gives -(0.5-1) = 0.5. Positions outside the widget are clamped to this
                // range.
                double newV = 0-(yVal * 2 - 1);
                if ( newV > 1 ){
                    newV = 1;
                }
                if ( newV < -1 ){
                    newV = -1;
                }
                sample.PAHDSRO_Values[selectedPoint] = (float)newV;
                
                sample.writeDataToNode();
                QueueDraw();
            }

			return false;
		}


	}

    /// <summary>
    /// Modal rename prompt. The constructor builds the widgets and runs the dialog, so it returns
    /// only after a button is pressed; the caller then reads entityName, which holds the edited
    /// text after Apply and the original name after Cancel.
    /// </summary>
    public class RenameSomethingDialog : Dialog {

        Label label1;
        Label label2;
        Gtk.Entry textBox1;
        Button OK;
        Button Cancel;

        public string entityName;
        public string entityType;

        public RenameSomethingDialog( string type, string name ) : base("Rename", (Gtk.Window)App.window.getWindowHandle(), DialogFlags.NoSeparator) {
            WidthRequest = 400;
            entityName = name;
            entityType = type;

            label1 = new Label();
            label1.Text = "Renaming:  "+entityName;
            VBox.PackStart( label1, false, true, 0 );

            label2 = new Label();
            label2.Text = "Enter the new name for the "+entityType+" below.";
            VBox.PackStart( label2, false, true, 0 );

            textBox1 = new Gtk.Entry();
            textBox1.Text = entityName;
            VBox.PackStart( textBox1, false, true, 0 );

            HBox hbox = new HBox();

            OK = new Button();
            OK.Label = "Apply";
            OK.Clicked += new EventHandler( this.applyButton_Click );
            hbox.PackEnd( OK, false, false, 0 );

            Cancel = new Button();
            Cancel.Label = "Cancel";
            Cancel.Clicked += new EventHandler( this.cancelButton_Click );
            hbox.PackEnd( Cancel, false, false, 0 );

            VBox.PackStart( hbox, false, true, 0 );

            this.ShowAll();

            // Run blocks inside the constructor until one of the buttons calls Respond.
            Run();
        }

        /// <summary>
        /// Copies the entry text before responding; this is the only place where entityName changes
        /// after construction.
        /// </summary>
        private void applyButton_Click( object sender, EventArgs e ){

            entityName = textBox1.Text;
            Respond(0);

        }

        /// <summary>
        /// Sends the same response code as Apply, so callers can tell the two apart only by
        /// entityName.
        /// </summary>
        private void cancelButton_Click( object sender, EventArgs e ){

            Respond(0);

        }

    }

    /// <summary>
    /// Public static modifier-key state. keyDown and keyUp set and clear a flag for Alt, Control or
    /// Shift, treating the left and right keys alike.
    /// </summary>
    public class KeyHandler {

		public static bool altDown = false;
		public static bool ctrlDown = false;
		public static bool shiftDown = false;

		public static Gdk.Key lastKey;

		public static void keyDown( Gdk.EventKey k ){


			// Recorded for every key, not only modifiers, so lastKey holds the most recent key
			// pressed or released.
			lastKey = k.Key;

			if ( lastKey == Gdk.Key.Alt_L ||
				 lastKey == Gdk.Key.Alt_R ){

				altDown = true;

			}

			if ( lastKey == Gdk.Key.Control_L ||
				 lastKey == Gdk.Key.Control_R ){

				ctrlDown = true;

			}

			if ( lastKey == Gdk.Key.Shift_L ||
				 lastKey == Gdk.Key.Shift_R ){

				shiftDown = true;

			}

		}

		/// <summary>
		/// Mirrors keyDown: releasing either key of a left/right pair clears the shared flag, even
		/// if the other key is still held.
		/// </summary>
		public static void keyUp( Gdk.EventKey k ){


			lastKey = k.Key;

			if ( lastKey == Gdk.Key.Alt_L ||
				 lastKey == Gdk.Key.Alt_R ){

				altDown = false;

			}

			if ( lastKey == Gdk.Key.Control_L ||
				 lastKey == Gdk.Key.Control_R ){

				ctrlDown = false;

			}

			if ( lastKey == Gdk.Key.Shift_L ||
				 lastKey == Gdk.Key.Shift_R ){

				shiftDown = false;

			}

		}

		public static bool doGlobalKeys(){

			return false;

		}

	}

	/// <summary>
	/// Main top-level window; owner is the GtkGUI whose waitingMessages queue is drained by
	/// showDialogs.
	/// </summary>
	public class GtkWindow : Gtk.Window {

		private GtkGUI owner;

		public SampleManager sampleManager;
        public WiringManager wiringEditor;
        public MachineManager machineManager;
        public PatternManager patternManager;
        public ArrangementManager arrangementManager;

        private Notebook notebook;

        public Label[] statusLabels;

		private ProgressBar volume;
		/// <summary>
		/// Smoothed meter level shown by the progress bar, moved each tick toward
		/// App.window.volValue.
		/// </summary>
		private float _volValue;

		public ArrayList floatingWindows;

		/// <summary>
		/// Static, so one flag guards the configuration dialog for every caller of configPressed.
		/// </summary>
		private static bool doingConfig = false;
		/// <summary>
		/// Last shown values, compared on each tick so that labels change only when App.window
		/// reports something new.
		/// </summary>
		private int _tickPlaying = -1;

		private long _playTime = -2;
		private long _totalTime = -2;

		public GtkWindow(GtkGUI owner) : base( Gtk.WindowType.Toplevel ){

			this.owner = owner;

			floatingWindows = new ArrayList();

			Title = "VioLet Composer";

			DefaultWidth = 720;
			DefaultHeight = 576;

			VBox mainHolder = new VBox();


			// Add menu bar
			HBox menuBar = new HBox();
			menuBar.PackStart( new MenubarWidget( this ), false, true, 0 );
			menuBar.PackStart( new ToolbarWidget( this ), true, true, 0 );

			VBox volumeHolder = new VBox();
			volumeHolder.PackStart( new Label("Master Volume"), true, true, 0 );

			// The progress bar is the read-only level meter; the HScale below is the control that
			// sets the master volume.
			volume = new ProgressBar( new Adjustment( 0.0, 0.0, 1.0, 0.01, 0.01, 0.0 ) );
			volume.HeightRequest = 8;
			volumeHolder.PackStart( volume, true, true, 0 );

			// Starts at the current App.audio.globalOutputVol over the range 0 to 1 and writes
			// each change back through masterVolume_ValueChanged.
			HScale vol = new HScale( new Adjustment( App.audio.globalOutputVol, 0.0, 1.0, 0.1, 0.1, 0.0 ) );
			vol.ValueChanged += new EventHandler( this.masterVolume_ValueChanged );
			vol.Digits = 2;
			vol.DrawValue = false;
			vol.WidthRequest = 100;
			volumeHolder.PackStart( vol, true, true, 0 );

			menuBar.PackStart( volumeHolder, false, true, 0 );


			
			mainHolder.PackStart( menuBar, false, true, 0 );

            notebook = new Notebook();

            wiringEditor = new WiringManager( this );
			sampleManager = new SampleManager();
            machineManager = new MachineManager();
            patternManager = new PatternManager();
            arrangementManager = new ArrangementManager();

            // Page order here is the tab order. Key routing compares the current page widget
            // rather than its index, so reordering the pages does not affect it.
            notebook.AppendPage( wiringEditor, new Label("Wiring Editor") );
            notebook.AppendPage( arrangementManager, new Label("Arrangement") );
            notebook.AppendPage( patternManager, new Label("Pattern Editor") );
            notebook.AppendPage( sampleManager, new Label("Sample Bank") );
            notebook.AppendPage( machineManager, new Label("Machine Manager") );

			mainHolder.PackStart( notebook );

			// updateDisplay uses label 0 for the buffer differences, 1 for play time, 2 for status
			// text, 3 for the composition name and 4 for the playing tick.
			int numLabels = 5;
			statusLabels = new Label[ numLabels ];
			HBox labelHolder = new HBox(true, 0);
			for ( int i = 0; i < numLabels; i++ ){
				Label l = new Label("Weebs "+i);
				statusLabels[i] = l;
				labelHolder.PackStart( l, true, true, 0 );
			}
			mainHolder.PackStart( labelHolder, false, false, 0 );

			Add( mainHolder );

		}

        /// <summary>
        /// Calls each manager's initialise after construction, with the wiring editor first.
        /// </summary>
        public void initialise(){
            wiringEditor.initialise();

            machineManager.initialise();
            patternManager.initialise();
            arrangementManager.initialise();
            sampleManager.initialise();
        }

        /// <summary>
        /// Holds the Gdk thread lock for the whole body and releases it on both return paths. The
        /// first three calls only count down initialDelay, and the return value App.isRunning tells
        /// the caller whether to keep ticking.
        /// </summary>
        public bool timerTick() {

            Gdk.Threads.Enter();

            if ( initialDelay > 0 ){
                initialDelay--;
                Gdk.Threads.Leave();
                return true;
            }

            // the WinForms forms have no loop of their own: let them paint, close and answer between Gtk's events
            System.Windows.Forms.Application.DoEvents();
            showDialogs();
            updateDisplay();

            Gdk.Threads.Leave();

			return App.isRunning;

		}

		private void updateDisplay(){

			int[] buff = App.window.buffValue;
			if ( buff != null ){
				// Shows buff[1]-buff[0] and buff[3]-buff[2], and is skipped while App.window has
				// no buffer array.
				statusLabels[0].Text = ""+(buff[1]-buff[0])+"  "+(buff[3]-buff[2]);
			}

			statusLabels[2].Text = App.window.statusString;
			statusLabels[3].Text = App.window.nameString;

			// Updates only on change, so the arrangement's tick display is not reset on every
			// timer tick.
			if ( App.window.tickPlaying != _tickPlaying ){

				_tickPlaying = App.window.tickPlaying;
                arrangementManager.setTickDisplay( App.window.tickPlaying );
                
                statusLabels[4].Text = ""+_tickPlaying;

			}

			String s = "";
            if ( App.window.totalTime != _totalTime || App.window.playTime != _playTime ){
                long played = App.window.playTime;
                long total = App.window.totalTime;
                _playTime = played;
                _totalTime = total;

                // Times are in nanoseconds: 83,450,000,000 gives 83 s and 450,000,000 ns, which
                // becomes 1 minute, 23 s and 45 hundredths, shown as 1:23.45. A negative play time
                // shows Buffering... instead.
                if ( played >= 0 ){
                    int seconds = (int)( played / 1000000000 );
                    int nano = (int)( played % 1000000000 );
                    int minutes = seconds / 60;
                    seconds = seconds % 60;
                    nano = nano / 10000000;

                    String secs = ""+seconds;
                    // Pads to two digits, so 5 s shows as 05.
                    if ( secs.Length < 2 ){
                        secs = "0"+secs;
                    }
                    String cents = ""+nano;
                    if ( cents.Length < 2 ){
                        cents = "0"+cents;
                    }
                    s = minutes+":"+secs+"."+cents;

                    // The total time uses the same conversion and is appended after a slash.
                    seconds = (int)( total / 1000000000 );
                    nano = (int)( total % 1000000000 );
                    minutes = seconds / 60;
                    seconds = seconds % 60;
                    nano = nano / 10000000;

                    secs = ""+seconds;
                    if ( secs.Length < 2 ){
                        secs = "0"+secs;
                    }
                    cents = ""+nano;
                    if ( cents.Length < 2 ){
                        cents = "0"+cents;
                    }
                    s = s + " / "+minutes+":"+secs+"."+cents;

                } else {
                    s = "Buffering...";
                }

                statusLabels[1].Text = s;
                
            }

			// Gradual fall of the volume meter...
			float newVolV = App.window.volValue;
			// A rising level takes 80% of the new reading and a falling one only 20%. From 0.5
			// with readings of 0, the meter shows 0.4, then 0.32, and so on.
			if ( newVolV > _volValue ){
				_volValue = newVolV * 0.8f + _volValue * 0.2f;
			} else {
				_volValue = newVolV * 0.2f + _volValue * 0.8f;
			}
			volume.Fraction = _volValue;

		}

        /// <summary>
        /// Tick counters: configFail delays the configuration prompt, initialDelay skips the first
        /// timer ticks, and dykDialog stays positive until the tips step has run once.
        /// </summary>
        private int configFail = 3;
        private int initialDelay = 3;
        private int dykDialog = 1;

        /// <summary>
        /// Runs at most one dialog step per tick. A queued message is shown and the method returns,
        /// so the configuration prompt and tips wait until the queue is empty.
        /// </summary>
        private void showDialogs(){

            if ( owner.waitingMessages.Count > 0 ){

                // Each queued entry is a string array, and its second element is passed first to
                // doShowMessageReally.
                string[] s = (string[])owner.waitingMessages[0];
                owner.waitingMessages.RemoveAt( 0 );
                owner.doShowMessageReally( s[1], s[0] );

                return;
            }

			// configFail counts down only on ticks with no queued message. When it reaches 0, the
			// prompt and dialog are shown and the failure flag is cleared.
			if ( App.configurationFailure ){
                configFail--;
                if ( configFail == 0 ){
                    App.window.showMessage(
                        "One or more configuration options were flagged as missing or invalid during startup. " +
                        "The configuration dialog will now open so you can review your settings.\r\n\r\n" +
                        "If this is the first time you have run VioLet Composer, or if you have just upgraded, this message simply " +
                        "means you have to set up your new settings for VioLet Composer." ,
                        "Configuration"
                    );
                    // doConfig blocks in ShowDialog until the configuration dialog closes, so the
                    // flag is cleared only afterwards.
                    doConfig();
                    App.configurationFailure = false;
                }
            }

            if ( dykDialog > 0 ){

                // Each preference read falls back to its default (tips on, number 0, no special
                // text) when the read or the cast throws.
                bool showDYK = true;
                try {
                    showDYK = (bool)App.window.getPreference( "Show 'Do You Know' Tips" );
                } catch ( System.Exception ){
                }

                int dykNum = 0;
                try {
                    dykNum = (int)App.window.getPreference( "DYK Number" );
                } catch ( System.Exception ){
                }

                string dykSpecial = "";
                try {
                    dykSpecial = (string)App.window.getPreference( "DYK Special" );
                } catch ( System.Exception ){
                }
                // If the stored special text already equals the built-in announcement, it is
                // cleared; otherwise the announcement is passed on. The form therefore gets the
                // announcement only while the preference holds something else.
                if ( dykSpecial.Equals( "Welcome to version 0.54 RC4\r\n   The \"VC Phone Home!\" release.\r\n\r\n * VC phones home to report usage and errors\r\n * No identifying information is recorded!\r\n\r\n * Fixed crash after renaming patterns\r\n * Fixed bug with shortening patterns\r\n * Added a sampler offset command (finally)\r\n * Modified startup procedure for the 999th time\r\n\r\nDon't be an open-source leech! Start work on one of our interesting challenges today.\r\n\r\n * Improve the help files - Translators?\r\n * VC needs an x64 compile of PortAudio\r\n * A wavelet compressor machine\r\n * A makefile/package to build under Linux\r\n * Decomposition of PCM >> Wavelets\r\n * A reverb machine for PCM and wavelets\r\n * Algorithm for handling loops in wiring\r\n * Implementing the use of different scales\r\n * Creating a video renderer class\r\n\r\nIf you test VioLet Composer regularly, PLEASE make a suggestion or bug report today!" ) ) {
                    dykSpecial = "";
                } else {
                    dykSpecial = "Welcome to version 0.54 RC4\r\n   The \"VC Phone Home!\" release.\r\n\r\n * VC phones home to report usage and errors\r\n * No identifying information is recorded!\r\n\r\n * Fixed crash after renaming patterns\r\n * Fixed bug with shortening patterns\r\n * Added a sampler offset command (finally)\r\n * Modified startup procedure for the 999th time\r\n\r\nDon't be an open-source leech! Start work on one of our interesting challenges today.\r\n\r\n * Improve the help files - Translators?\r\n * VC needs an x64 compile of PortAudio\r\n * A wavelet compressor machine\r\n * A makefile/package to build under Linux\r\n * Decomposition of PCM >> Wavelets\r\n * A reverb machine for PCM and wavelets\r\n * Algorithm for handling loops in wiring\r\n * Implementing the use of different scales\r\n * Creating a video renderer class\r\n\r\nIf you test VioLet Composer regularly, PLEASE make a suggestion or bug report today!";
                }

                // The reply to the HELLO call is dropped when it equals the fixed version string,
                // so only a different reply is shown.
                string ph = PhoneHome.phoneHome( "HELLO", "" );
                if ( ph.Equals( "VioLet Composer v0.54 RC4  (2007-08-06)" ) ){
                    ph = "";
                }

                // The modal form opens if tips are enabled or either text is non-empty.
                if ( showDYK || dykSpecial.Length > 0 || ph.Length > 0 ){
                    DYKForm form = new DYKForm( dykNum, dykSpecial, ph );
                    form.ShowDialog();
                }
                // Cleared whatever the outcome, so this block runs only once.
                dykDialog = 0;

            }
		}

		/// <summary>
		/// Restores the saved position and size from preferences before the base handler runs.
		/// </summary>
		protected override void OnShown(){

			Move( (int)App.window.getPreference( "Window Left" ),
				  (int)App.window.getPreference( "Window Top" ) );
			Resize( (int)App.window.getPreference( "Window Width" ),
					(int)App.window.getPreference( "Window Height" ) );

			base.OnShown();

		}

		/// <summary>
		/// Returns true, which keeps the window open, when checkSaveFile reports that the user
		/// cancelled. Otherwise it saves the geometry as preferences, sends a BYEBYE call and quits
		/// the Gtk main loop.
		/// </summary>
		protected override bool OnDeleteEvent( Gdk.Event evnt ){

			string cancelMsg = " Press cancel to keep VioLet Composer open.";

			if ( App.window.checkSaveFile( cancelMsg ) ){
				return true;
			}

			int l; int t;
			GetPosition( out l, out t );
			App.window.setPreference( "Window Left", l );
			App.window.setPreference( "Window Top", t );
			GetSize( out l, out t );
			App.window.setPreference( "Window Width", l );
			App.window.setPreference( "Window Height", t );
			// Always stored as not maximised.
			App.window.setPreference( "Window Maximised", false );

			PhoneHome.phoneHome( "BYEBYE", "" );

			Application.Quit();
			return false;

		}

		/// <summary>
		/// Updates the modifier flags first, so page handlers see the current Alt, Ctrl and Shift
		/// state.
		/// </summary>
		protected override bool OnKeyPressEvent( Gdk.EventKey evnt ){

			KeyHandler.keyDown( evnt );

			// the menus' keys (F5, Ctrl+S...) work on every page
			if ( KeyHandler.doGlobalKeys() || ActivateKey( evnt ) ) {
				return false;
			}

            // Keys not used by the menus go only to the visible editor page; other pages fall back
            // to default Gtk handling.
            if ( notebook.CurrentPageWidget == arrangementManager ){
                arrangementManager.keyPress( evnt );
                return false;
            }

            if ( notebook.CurrentPageWidget == patternManager ){
                patternManager.keyPress( evnt );
                return false;
            }

			return base.OnKeyPressEvent( evnt );

		}

		/// <summary>
		/// Release events skip the menu check and go straight to the active page, after the
		/// modifier flags are updated.
		/// </summary>
		protected override bool OnKeyReleaseEvent( Gdk.EventKey evnt ){

			KeyHandler.keyUp( evnt );
		
            if ( notebook.CurrentPageWidget == arrangementManager ){
                arrangementManager.keyRelease( evnt );
                return false;
            }

            if ( notebook.CurrentPageWidget == patternManager ){
                patternManager.keyRelease( evnt );
                return false;
            }

			return base.OnKeyReleaseEvent( evnt );
		}

		/// <summary>
		/// The sender is the HScale, and its 0 to 1 value becomes the global output volume.
		/// </summary>
		protected void masterVolume_ValueChanged( object sender, EventArgs e ){
			App.audio.globalOutputVol = (float)( (Range)sender ).Value;
		}

		/// <summary>
		/// The static handlers below take no state from a window instance and act through App.
		/// </summary>
		public static void playPressed( object obj, EventArgs args ) {
			App.audio.play();
		}

		public static void stopPressed( object obj, EventArgs args ) {
			App.audio.stop();
		}

		public static void recordPressed( object obj, EventArgs args ) {
			App.audio.record();
		}

		/// <summary>
		/// Offers to save unsaved changes first, and cancel aborts the open. The chooser lists only
		/// .wtm files; it is hidden before loading and destroyed afterwards on both outcomes.
		/// </summary>
		public static void openPressed( object obj, EventArgs args ) {

			if ( App.shortcuts.compositionHasChanged() ){
				if ( App.window.checkSaveFile( " Press cancel to keep working on the current file." ) ){
					return;
				}
			}

			FileChooserDialog chooser = new FileChooserDialog("Open File...",
					(GtkWindow)App.window.getWindowHandle(),
					FileChooserAction.Open );

			chooser.Filter = new FileFilter();
            chooser.Filter.AddPattern("*.wtm");

			chooser.AddButton( Stock.Cancel, ResponseType.Cancel );
			chooser.AddButton( Stock.Open, ResponseType.Ok );
			chooser.DefaultResponse = ResponseType.Ok;

			ResponseType resp = (ResponseType)chooser.Run();
			chooser.Hide();
			if ( resp == ResponseType.Ok ){
				string name = chooser.Filename;
				App.loadFile( name );
			}

			chooser.Destroy();

		}

		public static void savePressed( object obj, EventArgs args ) {
			App.saveFile( null, null, false );
		}

		public static void saveAsPressed( object obj, EventArgs args ) {

			string fileName = App.window.chooseSaveFile( "*.wtm", App.shortcuts.getCompositionDir() );

			if ( fileName != null ){

				// The second part of the split path gets .wtm appended unless it already ends with
				// it in any letter case, so song becomes song.wtm and Song.WTM is kept.
				string[] parts = App.decomposePath( fileName );
				if ( !parts[1].EndsWith( ".wtm", StringComparison.InvariantCultureIgnoreCase ) ){
					parts[ 1 ] = parts[ 1 ]+".wtm";
				}
				App.saveFile( parts[0], parts[1], false );

			}

		}

		public static void newPressed( object obj, EventArgs args ) {

			if ( App.shortcuts.compositionHasChanged() ){
				if ( App.window.checkSaveFile( " Press cancel to keep working on the current file." ) ){
					return;
				}
			}

			App.newFile();

		}

		/// <summary>
		/// Shows the properties dialog with the current values. If it is not cancelled, writes all
		/// five values back, updates nameString (shown in label 3 on the next tick), marks the
		/// composition changed and rebuilds the arrangement editor.
		/// </summary>
		public static void propsPressed( object obj, EventArgs args ) {

			string name = App.shortcuts.getCompositionName();
			int length = App.shortcuts.getArrangementLength();
			int barSig = App.shortcuts.getArrangementBarSig();
			int sectionSig = App.shortcuts.getArrangementSectionSig();
			int accent = App.shortcuts.getArrangementAccent();

			ArrangementPropertiesDialog dialog =
				new ArrangementPropertiesDialog( name, length, barSig, accent, sectionSig );
			dialog.ShowDialog();

			if ( !dialog.wasCancelled ){
                App.shortcuts.setCompositionName( dialog.arrangementName );
                App.shortcuts.setArrangementLength( dialog.arrangementLength );
                App.shortcuts.setArrangementBarSig( dialog.arrangementBarSig );
                App.shortcuts.setArrangementSectionSig( dialog.arrangementSectionSig );
                App.shortcuts.setArrangementAccent( dialog.arrangementAccent );

				App.window.nameString = dialog.arrangementName;
                App.shortcuts.setCompositionChanged( true );
                App.window.arrangementEditorRebuild();
			}

		}

		public static void aboutPressed( object obj, EventArgs args ) {

			// Run blocks until the about box closes, and Destroy then frees it.
			AboutDialog about = new AboutDialog();
			about.ProgramName = "VioLet Composer";
			about.Version = "v0.54 RC4  (2007-08-06)";
			about.Run();
			about.Destroy();

		}

		public static void helpPressed( object obj, EventArgs args ) {

			// Shown non-modally, so this returns at once.
			HelpForm form = new HelpForm( false );
			form.Show();

		}

		public static void configPressed( object obj, EventArgs args ) {

			// The lock serialises callers across threads. Because a thread can re-enter its own
			// lock, doingConfig is what stops a second call on the same thread while the dialog is
			// open.
			lock ( App.window ){

				if ( doingConfig == true ){
					return;
				}

				doingConfig = true;

				doConfig();

				doingConfig = false;
			}

		}

		/// <summary>
		/// If constructing the dialog throws, the error is logged under Main and nothing is shown.
		/// </summary>
		private static void doConfig() {

			ConfigDialog cd = null;

			try {

				cd = new ConfigDialog();

			} catch ( Exception e ){

				Logger.write( "Unable to open the configuration dialog:\n\n"+e.ToString(), "Main" );

				return;

			}

			cd.ShowDialog();
		}

	}

    /// <summary>
    /// One wire between two machine jacks, drawn as a line with a direction arrow at its midpoint.
    /// Only the arrow's area reacts to hover, double-click and the context menu.
    /// </summary>
    public class WiringWire : WiringWidget {

        CompositionNode wireDef;
        /// <summary>
        /// Square around the arrow, recomputed on every Paint, so hit tests use the last drawn
        /// position.
        /// </summary>
        Rectangle hitbox;
        bool hovering;

        public WiringWire( CompositionNode node, WiringEditor creator ) : base(){
            wireDef = node;
            owner = creator;
        }

        public override void MouseDown() {
        }

        public override void MouseMove() {
            // Setting owner.cancelEvent claims the move so later widgets skip it. Leaving the
            // arrow also claims one event, to redraw without the hover colour.
            if ( hitbox.Contains( owner.mouseX, owner.mouseY ) && !owner.cancelEvent ){
                hovering = true;
                owner.QueueDraw();
                owner.cancelEvent = true;
            } else if ( hovering ){
                hovering = false;
                owner.QueueDraw();
                owner.cancelEvent = true;
            }
        }

        public override void MouseUp( bool secondary ) {
        }

        /// <summary>
        /// Adds Delete only when the pointer is over the arrow.
        /// </summary>
        public override void getMenu( ArrayList menu ){
            if ( hitbox.Contains( owner.mouseX, owner.mouseY ) ){
                menu.Add( new ContextMenuItem( "Delete", this.handleDelete ) );
            }
        }

        /// <summary>
        /// Removes the wire's node from the composition, refreshes, then reinitialises and redraws
        /// the wiring editor.
        /// </summary>
        public void handleDelete( object sender, EventArgs args ){
            App.shortcuts.removeWire( wireDef );
            App.compositionChangedRefresh();
            owner.initialise();
            owner.QueueDraw();
        }

        public override void DoubleClick() {
            // Only claims the event so other widgets do not react; the wire has no double-click
            // action of its own.
            if ( hitbox.Contains( owner.mouseX, owner.mouseY ) && !owner.cancelEvent ){
                owner.cancelEvent = true;
            }
        }

        /// <summary>
        /// Looks up both machine boxes by the names stored on the wire's node and draws between
        /// their jack positions.
        /// </summary>
        public override void Paint( System.Drawing.Graphics g, Gdk.Rectangle a ){

            string fromMachineName = (string)wireDef.getAttribute("From Machine");
            string toMachineName = (string)wireDef.getAttribute("To Machine");

            string fromJackName = (string)wireDef.getAttribute("From Jack");
            string toJackName = (string)wireDef.getAttribute("To Jack");

            WiringBox fromBox = owner.boxByName( fromMachineName );
            WiringBox toBox = owner.boxByName( toMachineName );

            drawWire( g, fromBox.getOutputPos( fromJackName ),
                         toBox.getInputPos( toJackName ) );

        }

        private void drawWire( System.Drawing.Graphics g, Gdk.Point start, Gdk.Point end ){

            int x1 = start.X;
            int y1 = start.Y;
            int x2 = end.X;
            int y2 = end.Y;

            System.Drawing.Color white = System.Drawing.Color.FromArgb( 255, 255, 255 );
            System.Drawing.Pen drawPen = new System.Drawing.Pen( white );
            System.Drawing.Brush drawBrush = new System.Drawing.SolidBrush( white );

            System.Drawing.Brush hoverBrush = new System.Drawing.SolidBrush(
                System.Drawing.Color.FromArgb( 205, 205, 235 )
            );

            g.DrawLine( drawPen, x1, y1, x2, y2 );

            int midX = (x1 + x2) / 2;
            int midY = (y1 + y2) / 2;

            double size = owner.arrowSize;

            // The angle makes the arrow point from start to end. Horizontal left to right: atan 0
            // = 0, plus π because x2 > x1, plus π again gives 2π, pointing right. Right to left: 0
            // + π points left. Vertical downward: π/2 + π + π = 5π/2, pointing down.
            double angle = 0;
            double slope;
            if ( x2 != x1 ){
                slope = (double)( y2-y1 ) / (double)( x2-x1 );
                angle = Math.Atan( slope );
                if ( x2 > x1 ){
                    angle += Math.PI;
                }
            } else {
                angle = Math.PI / 2;
                if ( y2 > y1 ){
                    angle += Math.PI;
                }
            }
            angle += Math.PI;  // point backwards...

            System.Drawing.Point[] ps = new System.Drawing.Point[3];
            // Three vertices spaced 2π/3 apart at radius size around the midpoint form an
            // equilateral triangle whose first vertex is the tip.
            for ( int i = 0; i < 3; i++ ){
                int pointX = midX+(int)( Math.Cos( angle+Math.PI*(i*2/3.0) ) * size );
                int pointY = midY+(int)( Math.Sin( angle+Math.PI*(i*2/3.0) ) * size );
                ps[i] = new System.Drawing.Point( pointX, pointY );
            }
            if ( hovering ){
                g.FillPolygon( hoverBrush, ps );
            } else {
                g.FillPolygon( drawBrush, ps );
            }

            // Hit square of side 1.5 times size, centred on the midpoint.
            hitbox = new Rectangle( (int)( midX - size*0.75 ), (int)( midY - size*0.75 ), (int)( size*1.5 ), (int)( size*1.5 ) );

            // Pens and brushes are created and disposed on each call.
            drawPen.Dispose();
            drawBrush.Dispose();
            hoverBrush.Dispose();

        }

    }

}
