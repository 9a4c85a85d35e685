/*
 * Builds a dialog with one row per parameter of a named machine and keeps that dialog in step with
 * the machine. Each row has a name label, a value label and a control chosen by parameter type.
 * Moving a slider sends the new value to App.audio.triggerRealTime. A repeating 101 ms GLib
 * timeout refreshes every value label. On each slider event and each tick, getParamFromControl
 * looks the machine up again by name and re-resolves the parameter by name. Destroying the dialog
 * removes that timeout and notifies the main window.
 */
using System;
using Gtk;

namespace Wavelet_Tracker{
	// A window showing all the labels and controls for a machine's parameters
	public class MachineParameterWindow:Dialog{
		/// <summary>
		/// Continuous parameters are scaled onto a slider from 0 to this value and divided by it
		/// again on change.
		/// </summary>
		const int CTS_TRACKBAR_MAX=9999; // windows trackbar has this as the max (yeah.. 10,000 param values.. GOOD resolution!)

		string machineName;
		/// <summary>
		/// One entry per machine parameter, indexed like machine.parameters; an entry stays null
		/// when building its row threw.
		/// </summary>
		MachineParameterControl[] controls=null;
		/// <summary>
		/// GLib source id of the refresh timeout, removed again when the window is destroyed.
		/// </summary>
		uint timer;

		// constructor
		public MachineParameterWindow(string machineName):base(machineName, (Gtk.Window)App.window.getWindowHandle(), DialogFlags.DestroyWithParent | DialogFlags.NoSeparator){
			this.machineName = machineName;

			this.SetPosition(Gtk.WindowPosition.Mouse);
			Title = machineName;
			WidthRequest = 400;
			KeepAbove = true;

			InitialiseComponents();

			this.ShowAll();
			// The timeout starts only after the controls exist, because each tick walks the
			// controls array.
			timer = GLib.Timeout.Add(101, new GLib.TimeoutHandler(runWindow));
		}

		// Called by autoupdate every 101ms
		public bool runWindow(){
			// Returning true keeps the GLib timeout firing, even after a caught exception. The
			// catch clears App.isRunning, sends the report through PhoneHome, writes it to the log
			// and shows it in an error dialog.
			try{
				timer_Tick();
			}catch(Exception err){
				App.isRunning = false;
				string errorStr = "The application crashed in a MACHINE WINDOW:\r\n\r\n"+err.ToString()+"\r\n\r\nPlease report this error to the development team.";
				PhoneHome.phoneHome("CRASH!\r\n\r\n"+errorStr, "");
				Logger.writeError(errorStr, "Machine Window");
				ErrorDialog.Show(errorStr);
			}
			return true;
		}

		// Setup the controls
		void InitialiseComponents(){
			this.Destroyed += new EventHandler(MachineParameterWindow_Closing);

			// find the machine
			MachineParameterisedBase machine = App.audio.findMachineReflection(machineName);

			// setup controls
			controls = new MachineParameterControl[machine.parameters.Length];

			// remove the OK button
			this.VBox.Remove(this.VBox.Children[0]);

			// When one row throws, the error is logged and the row is still added with whatever
			// was packed so far; its controls entry stays null, so later lookups skip it.
			for (int i=0;i<controls.Length;i++){
				// control holder
				HBox hb = new HBox();
				hb.WidthRequest = 400;

				// get the parameter
				MachineParameter param = machine.parameters[i];

				// 'shortcuts' length
				App.shortcuts.getMachineParameter(machineName, param.parameterName);

				// build it
				try{
					// param name
					Label lab = new Label();
					lab.Text = param.parameterName;
					lab.WidthRequest = 100;
					hb.PackStart(lab, false, true, 0);

					// current value of that param
					Label valLab = new Label();
					valLab.Text = param.paramStr();
					valLab.WidthRequest = 60;
					hb.PackStart(valLab, false, true, 0);

					// param controller
					if (param.parameterType==ParameterType.Continuous){
						MachineParameterContinuous mParamCont = (MachineParameterContinuous)param;
						// The 99 is the slider step. Example: a value of 0.5 gives (int)(0.5*9999)
						// = 4999, and t_ValueChanged later maps 4999 back to about 0.49995.
						HScale hs = new HScale(0, CTS_TRACKBAR_MAX, 99);
						try{
							hs.Value = (int)(((float)param.parameterValue) * CTS_TRACKBAR_MAX);
						}catch(Exception){}
						hs.ValueChanged += new EventHandler(t_ValueChanged);
						hs.WidthRequest = 240;
						hs.DrawValue = false;
						hb.PackStart(hs, true, true, 0);

						MachineParameterControl paramControl = new MachineParameterControl();
						paramControl.parameter = param;
						paramControl.windowControl = hs;
						paramControl.windowLabel = valLab;
						paramControl.machineName = machine.machineName;
						controls[i] = paramControl;

					}else if (param.parameterType==ParameterType.KeysOnly){
						Label keyLab = new Label();
						keyLab.Name = param.parameterName;
						keyLab.Text = "[Keyboard Control]";
						keyLab.WidthRequest = 240;
						hb.PackStart(keyLab, true, true, 0);

						MachineParameterControl paramControl = new MachineParameterControl();
						paramControl.parameter = param;
						paramControl.windowControl = keyLab;
						paramControl.windowLabel = valLab;
						paramControl.machineName = machine.machineName;
						controls[i] = paramControl;

					}else if (param.parameterType==ParameterType.Discrete){
						MachineParameterDiscrete mParamDisc = (MachineParameterDiscrete)param;
						int maxCount = mParamDisc.maxVal();
						double currSliderPos = (int)mParamDisc.parameterValue;
						// The upper bound of maxCount+0.9 lets the slider reach maxCount itself.
						// d_ValueChanged truncates to int, so with maxCount 3 every position from
						// 3.0 to 3.9 sends 3.
						Adjustment adj = new Adjustment(currSliderPos, 0, maxCount+0.9, 1, 1, 0);
						HScale hs = new HScale(adj);
						hs.Name = param.parameterName;
						hs.Value = (int)param.parameterValue;

						hs.ValueChanged += new EventHandler(d_ValueChanged);
						hs.WidthRequest = 240;
						hs.DrawValue = false;
						hb.PackStart(hs, true, true, 0);

						MachineParameterControl paramControl = new MachineParameterControl();
						paramControl.parameter = param;
						paramControl.windowControl = hs;
						paramControl.windowLabel = valLab;
						paramControl.machineName = machine.machineName;
						controls[i] = paramControl;

					}else if (param.parameterType==ParameterType.Switch){
						MachineParameterSwitch mParamSwitch = (MachineParameterSwitch)param;
						// A two-position slider: on change, s_ValueChanged sends true only when
						// the value is 1.
						HScale hs = new HScale(0, 1, 1);
						hs.Name = param.parameterName;
						hs.Value = 0;
						if ((bool)param.parameterValue){
							hs.Value = 1;
						}

						hs.ValueChanged += new EventHandler(s_ValueChanged);
						hs.WidthRequest = 240;
						hb.PackStart(hs, true, true, 0);

						MachineParameterControl paramControl = new MachineParameterControl();
						paramControl.parameter = param;
						paramControl.windowControl = hs;
						paramControl.windowLabel = valLab;
						paramControl.machineName = machine.machineName;
						controls[i] = paramControl;
					}else{
						throw new Exception("format not supported: "+param.parameterType.ToString());
					}
				}catch(Exception err){
					Logger.writeError(err.ToString(), "Machine Window");
				}
				this.VBox.Add(hb);
			}
		}

		// closed
		void MachineParameterWindow_Closing(object sender, EventArgs e){
			// Without this removal, the timeout would keep calling runWindow on a destroyed
			// window.
			GLib.Source.Remove(timer);
			App.window.machineWindowClosing(this);
		}

		void s_ValueChanged(object sender, EventArgs e){
			MachineParameterisedBase machine = App.audio.findMachineReflection(machineName);
			int val = (int)((HScale)sender).Value;
			MachineParameter param = getParamFromControl((Widget)sender);
			if (param==null){
				return; // machine removed?
			}
			App.audio.triggerRealTime(machine, new MachineParameterChange(param, (val==1), "", null));
		}

		void d_ValueChanged(object sender, EventArgs e){
			MachineParameterisedBase machine = App.audio.findMachineReflection(machineName);
			int val = (int)((HScale)sender).Value;
			MachineParameter param = getParamFromControl((Widget)sender);
			if (param==null){
				return; // machine removed?
			}
			App.audio.triggerRealTime(machine, new MachineParameterChange(param, val, "", null));
		}

		void t_ValueChanged(object sender, EventArgs e){
			MachineParameterisedBase machine = App.audio.findMachineReflection(machineName);
			double val = ((HScale)sender).Value;
			float fVal = (float)((val) / (double)(CTS_TRACKBAR_MAX));
			MachineParameter param = getParamFromControl((Widget)sender);
			if (param==null){
				return; // machine removed?
			}
			App.audio.triggerRealTime(machine, new MachineParameterChange(param, fVal, "", null));
		}

		/// <summary>
		/// Finds the control row whose widget is c by a linear scan. It then fetches the parameter
		/// object of that name from the machine as it is now and stores it back into the row.
		/// Returns null when the machine is not found, no row owns the widget, or the machine has
		/// no parameter of that name.
		/// </summary>
		MachineParameter getParamFromControl(Widget c){
			MachineParameterisedBase machine = App.audio.findMachineReflection(machineName);
			if (machine==null) return null;
			for (int i=0;i<controls.Length;i++){
				MachineParameterControl control = controls[i];
				if (control!=null && control.windowControl==c){
					// update the object associated with this control
					MachineParameter found = machine.findParameter(control.parameter.parameterName);
					if (found!=null) control.parameter = found;
					return found;
				}
			}
			return null;
		}

		// Callback for updating the windows on-screen values on a timer
		void timer_Tick(){
			// The refresh goes through getParamFromControl, so each label shows the value of the
			// machine's current parameter object, not a stale copy.
			foreach(MachineParameterControl paramControl in controls){
				if (paramControl!=null){
					MachineParameter param = getParamFromControl(paramControl.windowControl);
					if (param!=null){
						paramControl.windowLabel.Text = param.paramStr();
					}
				}
			}
		}
	}
}
