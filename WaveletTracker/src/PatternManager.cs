/*
 * Provides the pattern-editing pane: a left-hand grid editor with an octave and play toolbar, and
 * right-hand lists of machines, of patterns for the selected machine, and of that machine's
 * parameter groups. Choosing a machine cascades through the GTK cursor events: it rebuilds the
 * pattern and track lists, and re-selecting a pattern rebuilds the editor's columns from that
 * pattern's tracks. Each list row keeps its backing object in column 1, and the getSelected
 * helpers read it from the tree view cursor. Edits made in the grid come back through DataChanged
 * and are written as "Command" child nodes of the track's composition node. Pattern and track
 * buttons change the composition, then refresh these lists and rebuild the arrangement editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gtk;

using System.Drawing.Imaging;


namespace Wavelet_Tracker
{
	public class PatternManager : Gtk.HPaned
	{
		/// <summary>
		/// Set by refreshTrackList when the selected machine has at least one non-global parameter
		/// group; addTrack_Clicked does nothing while it is false.
		/// </summary>
		private bool patternHasTracks;
		
		private PatternEditor patternEditor;
		
		private Gtk.TreeView patternListWidget;
		private Gtk.ListStore patternList;
		
		private Gtk.TreeView machineListWidget;
		private Gtk.ListStore machineList;

		private Gtk.TreeView trackListWidget;
		private Gtk.ListStore trackList;
		
		/// <summary>
		/// Builds the widget tree: Pack1 holds the editor with its toolbar, and Pack2 holds a
		/// vertical pane with the machine list above a second pane, which in turn holds the pattern
		/// list with its buttons above the track list with its buttons.
		/// </summary>
		public PatternManager()
		{
			Logger.write("Pattern manager constructing.", "Pattern Manager");
			Gtk.VBox patternEditorBox = new Gtk.VBox();
			Gtk.HBox topBox = new Gtk.HBox();
				patternEditor = new PatternEditor();
				patternEditor.WidthRequest = 500;
				// The octave range is 0 to 19. The handler is attached before Value is set to 6,
				// so the editor receives that starting octave through octave_ValueChanged.
				Gtk.SpinButton octaveList = new Gtk.SpinButton(0,19,1);
				octaveList.Digits = 0;
				octaveList.ValueChanged += octave_ValueChanged;
				octaveList.Value = 6;
				Gtk.ComboBox scaleList = new Gtk.ComboBox(new string[] { "Semitone Scale" });
				scaleList.Active = 0;
				Gtk.Button playPatternButton = new Gtk.Button("Play");
				playPatternButton.Clicked += this.playPatternButton_Clicked;
				// PackEnd places widgets from the right edge inward, so the visual order is Play,
				// Scale, scale list, Octave, octave spinner.
				topBox.PackEnd(octaveList, false, true, 5);
				topBox.PackEnd(new Gtk.Label("Octave"), false, true, 5);
				topBox.PackEnd(scaleList, false, true, 5);
				topBox.PackEnd(new Gtk.Label("Scale"), false, true, 5);
				topBox.PackEnd(playPatternButton, false, true, 5);
				patternEditorBox.PackStart(topBox, false, true, 0);
				patternEditor.DataChanged += patternEditor_DataChanged;
				patternEditorBox.PackStart(patternEditor, true, true, 0);
				Pack1(patternEditorBox, true, true);
			Gtk.VPaned trackBox = new Gtk.VPaned();
				Gtk.ScrolledWindow listScroll = new Gtk.ScrolledWindow();
				listScroll.WidthRequest = 200;
				// Each list store holds a display string in column 0 and the backing object in
				// column 1, which the getSelected...Obj helpers read back.
				machineList = new Gtk.ListStore(typeof(string), typeof(object));
				machineListWidget = new Gtk.TreeView(machineList);
				machineListWidget.AppendColumn("Machines", new Gtk.CellRendererText(), "text", 0);
				machineListWidget.CursorChanged += this.machineList_SelectedIndexChanged;
				machineListWidget.EnableSearch = false;
				machineListWidget.HeightRequest = 120;
				listScroll.Add(machineListWidget);
				trackBox.Pack1(listScroll, false, true);
					Gtk.VPaned templateSideBox = new Gtk.VPaned();
					listScroll = new Gtk.ScrolledWindow();
					listScroll.WidthRequest = 200;
						Gtk.VBox templateListBox = new Gtk.VBox();
						patternList = new Gtk.ListStore(typeof(string), typeof(object));
						patternListWidget = new Gtk.TreeView(patternList);
						patternListWidget.AppendColumn("Patterns", new Gtk.CellRendererText(), "text", 0);
						patternListWidget.CursorChanged += this.patternList_SelectedIndexChanged;
						patternListWidget.EnableSearch = false;
						patternListWidget.HeightRequest = 150;
						listScroll.Add(patternListWidget);
						templateListBox.PackStart(listScroll, true, true, 0);
						Gtk.HBox buttonBox1 = new Gtk.HBox();
						Gtk.Button actionButton = new Gtk.Button("Pattern Properties");
						actionButton.Clicked += this.patternProps_Clicked;
						buttonBox1.PackStart(actionButton, true, true, 0);
						actionButton = new Gtk.Button("New Pattern");
						actionButton.Clicked += this.newPattern_Clicked;
						buttonBox1.PackStart(actionButton, true, true, 0);
						templateListBox.PackStart(buttonBox1, false, true, 0);
						Gtk.HBox buttonBox2 = new Gtk.HBox();
						actionButton = new Gtk.Button("Delete Pattern");
						actionButton.Clicked += this.delPattern_Clicked;
						buttonBox2.PackStart(actionButton, true, true, 0);
						actionButton = new Gtk.Button("Clone Pattern");
						actionButton.Clicked += this.clonePattern_Clicked;
						buttonBox2.PackStart(actionButton, true, true, 0);
						templateListBox.PackStart(buttonBox2, false, true, 0);
						templateSideBox.Pack1(templateListBox, true, true);
						Gtk.VBox instanceListBox = new Gtk.VBox();
						listScroll = new Gtk.ScrolledWindow();
						listScroll.WidthRequest = 200;
						// The track list has no CursorChanged handler; its selection is only read
						// when Add Track is clicked.
						trackList = new Gtk.ListStore(typeof(string), typeof(object));
						trackListWidget = new Gtk.TreeView(trackList);
						trackListWidget.AppendColumn("Tracks", new Gtk.CellRendererText(), "text", 0);
						trackListWidget.EnableSearch = false;
						trackListWidget.HeightRequest = 60;
						listScroll.Add(trackListWidget);
						instanceListBox.PackStart(listScroll, true, true, 0);
						templateSideBox.Pack2(instanceListBox, false, true);
						Gtk.Button sideButton = new Gtk.Button("Add Track");
						sideButton.Clicked += this.addTrack_Clicked;
						instanceListBox.PackStart(sideButton, false, true, 0);
						sideButton = new Gtk.Button("Remove Track");
						sideButton.Clicked += this.remTrack_Clicked;
						instanceListBox.PackStart(sideButton, false, true, 0);
					trackBox.Add2(templateSideBox);
			Pack2(trackBox, false, true);
		}
		
		
		private void playPatternButton_Clicked(object sender, EventArgs e)
		{
			// Plays the selected pattern node on the selected machine; either argument may be null
			// when nothing is selected.
			App.audio.triggerRealTime(getSelectedMachineObj(), getSelectedPatternObj());
		}
		
		private void octave_ValueChanged(object sender, EventArgs e)
		{
			// The spin button value is a double; the cast truncates it to the whole octave number.
			this.patternEditor.octave = (int) ((Gtk.SpinButton) sender).Value;
		}
		
		/// <summary>
		/// Puts the editor in pattern mode and empties it before the machine list is loaded.
		/// Loading the machine list moves its cursor, which cascades into the pattern and track
		/// lists.
		/// </summary>
		public void initialise()
		{
			Logger.write("Pattern manager initialising.", "Pattern Manager");
			
			this.patternEditor.isArrangementEditor = false;
			
			this.patternEditor.SetRowCount(0);
			this.patternEditor.clearColumns();
			this.refreshMachineList();
			patternEditor.cursorHome();
		}
		
		/// <summary>
		/// Rebuilds every editor column for the selected pattern on the selected machine. With
		/// either selection missing, the editor is emptied instead. Row count, time signature,
		/// accent and bar signature come from the pattern node before the columns are recreated.
		/// </summary>
		public void refreshPattern(object sender)
		{
			if(this.getSelectedPattern() == null || this.getSelectedMachine() == null)
			{
				this.patternEditor.clearColumns();
				this.patternEditor.SetRowCount(0);
				return;
			}
			Gtk.TreeIter iter;
			Gtk.TreePath path;
			path = this.getSelectedPattern();
			CompositionNode patternDef = null;
			if(this.patternList.GetIter(out iter,path))
			{
				patternDef = ((CompositionNode) this.patternList.GetValue(iter,1));
			}

			this.patternEditor.SetRowCount((int) patternDef.getAttribute("Pattern Length"));
			this.patternEditor.timeSig = App.shortcuts.getPatternTimesig(patternDef);
			this.patternEditor.accentBeat = App.shortcuts.getPatternAccent(patternDef);
			this.patternEditor.barSig = App.shortcuts.getPatternBarsig(patternDef);
			
			this.patternEditor.clearColumns();
			
			MachineBase selectedMachine = null;
			path = this.getSelectedMachine();
			if(this.machineList.GetIter(out iter,path))
			{
				selectedMachine = ((MachineBase) this.machineList.GetValue(iter,1));
			}
			
			// The selected machine is cast to the parameterised type because only that type
			// exposes the parameter list used to build columns.
			MachineParameterisedBase machine = (MachineParameterisedBase) selectedMachine;
			MachineParameter[] parameters = machine.parameters;
			
			List<CompositionNode> tracks = App.shortcuts.getPatternTracks(patternDef);
			
			string trackName;
			int trackNum;
			// Two passes over the tracks: the first adds columns only for tracks in group 0, and
			// the second adds the rest. Group-0 columns therefore always sit leftmost, whatever
			// the order of the tracks in the pattern. Each track gets one column per parameter
			// whose group matches the track's group number.
			foreach(CompositionNode track in tracks)
			{
				App.shortcuts.getTrackInfo(track,out trackNum,out trackName);
				if(trackNum != 0)
				{
					continue;
				}
				foreach(MachineParameter parameter in parameters)
				{
					if(parameter.parameterGroup != trackNum)
					{
						continue;
					}
					this.addColumn(parameter,track,trackName,patternDef);
				}
			}
			foreach(CompositionNode track in tracks)
			{
				App.shortcuts.getTrackInfo(track,out trackNum,out trackName);
				if(trackNum == 0)
				{
					continue;
				}
				foreach(MachineParameter parameter in parameters)
				{
					if(parameter.parameterGroup != trackNum)
					{
						continue;
					}
					this.addColumn(parameter,track,trackName,patternDef);
				}
			}
			// Any non-null sender, including the list widget or this manager after a track change,
			// sends the editor cursor back to its home position.
			if(sender != null){patternEditor.cursorHome();}
		}
		
		/// <summary>
		/// Maps the parameter type to a column format and a width: Discrete gets a 3-wide value
		/// column, Switch a 3-wide boolean, Continuous a 4-wide value, and Note a 7-wide note
		/// column. Any other type throws. Each column is bound to an EditingTrack, which later
		/// identifies the track in DataChanged.
		/// </summary>
		public void addColumn(MachineParameter param, CompositionNode trackDef, string trackName, CompositionNode patternDef)
		{
			if(param.parameterType == ParameterType.Discrete)
			{
				PatternEditorColumn addedColumn = this.patternEditor.AddColumn(ColumnFormat.Value,3,new EditingTrack(trackDef,param,trackName,patternDef));
				this.patternEditor.refreshColumn(addedColumn);
			}
			else if(param.parameterType == ParameterType.Switch)
			{
				PatternEditorColumn addedColumn = this.patternEditor.AddColumn(ColumnFormat.Boolean,3,new EditingTrack(trackDef,param,trackName,patternDef));
				this.patternEditor.refreshColumn(addedColumn);
			}
			else if(param.parameterType == ParameterType.Continuous)
			{
				PatternEditorColumn addedColumn = this.patternEditor.AddColumn(ColumnFormat.Value,4,new EditingTrack(trackDef,param,trackName,patternDef));
				this.patternEditor.refreshColumn(addedColumn);
			}
			else if(param.parameterType == ParameterType.Note)
			{
				PatternEditorColumn addedColumn = this.patternEditor.AddColumn(ColumnFormat.Note,7,new EditingTrack(trackDef,param,trackName,patternDef));
				this.patternEditor.refreshColumn(addedColumn);
			}
			else
			{
				throw new Exception("Type not supported");
			}
		}
		
		/// <summary>
		/// Rebuilds the machine list from the composition's machine nodes, pairing each one with
		/// the audio engine's instance found by "Machine Name". The previous cursor path is
		/// restored where possible; otherwise the first row is selected, so a machine is selected
		/// whenever the list has rows.
		/// </summary>
		public void refreshMachineList()
		{
			Gtk.TreePath selPath = this.getSelectedMachine();
			machineList.Clear();
			
			ArrayList machines = App.shortcuts.getMachines();
			
			for(int x = 0; x < machines.Count; x++)
			{
				CompositionNode machine = ((CompositionNode) machines[x]);
				string machineName = (string) machine.getAttribute("Machine Name");
				MachineBase instance = App.audio.findMachineReflection(machineName);
				machineList.AppendValues(instance.machineName,instance);
			}

			// Restoring the cursor fires CursorChanged, which refreshes the pattern and track
			// lists for the restored machine.
			if(selPath != null){machineListWidget.SetCursor(selPath, null, false);}
			
			if(this.getSelectedMachine() == null)
			{
				machineListWidget.SetCursor(Gtk.TreePath.NewFirst(), null, false);
			}
		}
		
		/// <summary>
		/// Returns the cursor path of the machine list, or null when it has no cursor.
		/// </summary>
		private Gtk.TreePath getSelectedMachine()
		{
			Gtk.TreePath selPath = null;
			Gtk.TreeViewColumn selColumn = null;
			machineListWidget.GetCursor(out selPath, out selColumn);
			return selPath;
		}
		
		private MachineBase getSelectedMachineObj()
		{
			MachineBase item = null;
			Gtk.TreeIter iter;
			Gtk.TreePath path = this.getSelectedMachine();
		
			// GetIter returns false when the path does not name a row, and the method then returns
			// null.
			if(machineList.GetIter(out iter,path))
			{
				item = ((MachineBase) machineList.GetValue(iter,1));
			}
			
			return item;
		}
		private void machineList_SelectedIndexChanged(object sender,EventArgs e)
		{
			this.refreshPatternList();
			this.refreshTrackList();
		}
		
		/// <summary>
		/// Lists only the patterns whose "Pattern Type" equals the selected machine's machineType.
		/// The editor is emptied before the cursor is restored, so the editor stays empty unless
		/// the re-selection fires patternList_SelectedIndexChanged and rebuilds the columns.
		/// </summary>
		private void refreshPatternList()
		{
			Gtk.TreePath selPath = this.getSelectedPattern();
			patternList.Clear();
			
			MachineBase selMachine = getSelectedMachineObj();
			if(selMachine != null)
			{
				ArrayList patterns = App.shortcuts.getPatterns();
			
				for(int x = 0; x < patterns.Count; x++)
				{
					CompositionNode pattern = ((CompositionNode) patterns[x]);
					string patternType = (string) pattern.getAttribute("Pattern Type");
					if(patternType.Equals(selMachine.machineType))
					{
						patternList.AppendValues(pattern.getAttribute("Pattern Name"),pattern);
					}
				}
			}

			this.patternEditor.SetRowCount(0);
			this.patternEditor.clearColumns();
			if(selPath != null){patternListWidget.SetCursor(selPath, null, false);}
			
			if(this.getSelectedPattern() == null)
			{
				patternListWidget.SetCursor(Gtk.TreePath.NewFirst(), null, false);
			}
		}

		private Gtk.TreePath getSelectedPattern()
		{
			Gtk.TreePath selPath = null;
			Gtk.TreeViewColumn selColumn = null;
			patternListWidget.GetCursor(out selPath, out selColumn);
			return selPath;
		}
		
		private CompositionNode getSelectedPatternObj()
		{
			Gtk.TreeIter iter;
			Gtk.TreePath path = this.getSelectedPattern();
		
			if(this.patternList.GetIter(out iter,path))
			{
				return ((CompositionNode) patternList.GetValue(iter,1));
			}
			return null;
		}
		
		private void patternList_SelectedIndexChanged(object sender,EventArgs e)
		{
			this.refreshPattern(sender);
		}
		
		/// <summary>
		/// Builds one row per non-global parameter group and names it by joining the names of all
		/// parameters in that group. Example: parameters A (group 1), B (group 2) and C (group 1)
		/// give the rows "A, C" for group 1 and "B" for group 2. The cursor is restored or set to
		/// the first row only when a machine is selected.
		/// </summary>
		private void refreshTrackList()
		{
			Gtk.TreePath selPath = this.getSelectedTrack();
			trackList.Clear();
			
			this.patternHasTracks = false;
			MachineBase selectedMachine = this.getSelectedMachineObj();
			if(selectedMachine != null)
			{
				MachineParameterisedBase machine = (MachineParameterisedBase) selectedMachine;

				MachineParameter[] parameters = machine.parameters;
			
				// A working copy is consumed from the front; each taken parameter also removes
				// every later parameter in the same group, so each group produces exactly one row.
				ArrayList remainingParameters = new ArrayList(parameters);
				while(remainingParameters.Count > 0)
				{
					MachineParameter parameter = (MachineParameter) remainingParameters[0];
					remainingParameters.RemoveAt(0);
					
					if(parameter.parameterGroup == ParameterGroup.Global)
					{
						continue;
					}
					string trackName = parameter.parameterName;
					
					int o = 0;
					MachineParameter otherParameter;
					for(o = 0; o < remainingParameters.Count; o++)
					{
						otherParameter = (MachineParameter) remainingParameters[o];
						if(otherParameter.parameterGroup != parameter.parameterGroup)
						{
							continue;
						}
						trackName = trackName + ", " + otherParameter.parameterName;
						remainingParameters.RemoveAt(o);
						// Stepping back after RemoveAt keeps o on the element that shifted into
						// the removed slot, so no parameter is skipped.
						o--;
					}
					trackList.AppendValues(trackName,new PatternTrackItem(trackName,parameter.parameterGroup));
					this.patternHasTracks = true;
				}

				if(selPath != null){trackListWidget.SetCursor(selPath, null, false);}
				
				if(this.getSelectedTrack() == null)
				{
					trackListWidget.SetCursor(Gtk.TreePath.NewFirst(), null, false);
				}
			}
		}
		
		private Gtk.TreePath getSelectedTrack()
		{
			Gtk.TreePath selPath = null;
			Gtk.TreeViewColumn selColumn = null;
			trackListWidget.GetCursor(out selPath, out selColumn);
			return selPath;
		}
		
		private PatternTrackItem getSelectedTrackObj()
		{
			Gtk.TreeIter iter;
			Gtk.TreePath path = this.getSelectedTrack();
		
			if(this.trackList.GetIter(out iter,path))
			{
				return ((PatternTrackItem) trackList.GetValue(iter,1));
			}
			return null;
		}
		
		/// <summary>
		/// Asks the shortcuts layer to clone the selected pattern node, then reloads this machine's
		/// pattern list and the arrangement editor.
		/// </summary>
		private void clonePattern_Clicked(object sender,EventArgs e)
		{
			if(this.getSelectedPatternObj() == null)
			{return;}
			
			CompositionNode selPattern = this.getSelectedPatternObj();
			
			App.shortcuts.clonePattern(selPattern);
	
			this.refreshPatternList();
			
			App.window.arrangementEditorRebuild();
		}
		/// <summary>
		/// After confirmation, deletes the pattern data and also the selected machine's cues that
		/// refer to this pattern by name.
		/// </summary>
		private void delPattern_Clicked(object sender,EventArgs e)
		{
			if(this.getSelectedPatternObj() == null)
			{return;}
			
			CompositionNode selPattern = this.getSelectedPatternObj();
			
			if(!App.window.showQuestion("Are you sure you want to remove the pattern '"+ ((string) selPattern.getAttribute("Pattern Name")) +"'?","Confirmation"))
			{return;}
			
			App.shortcuts.removePatternData(selPattern);
			App.shortcuts.removeMachinePatternCues(getSelectedMachineObj().machineName, (string) selPattern.getAttribute("Pattern Name"));
	
			this.refreshPatternList();
			
			App.window.arrangementEditorRebuild();
		}
		/// <summary>
		/// Opens the properties dialog filled with the current values. If it is not cancelled,
		/// applies the new values and marks the composition changed.
		/// </summary>
		private void patternProps_Clicked(object sender,EventArgs e)
		{
			if(this.getSelectedPatternObj() == null)
			{return;}
			
			CompositionNode selPattern = this.getSelectedPatternObj();
			
			string currentName = (string) selPattern.getAttribute("Pattern Name");
			int currentLength = (int) selPattern.getAttribute("Pattern Length");
			int patternTimeSig = App.shortcuts.getPatternTimesig(selPattern);
			int patternBarSig = App.shortcuts.getPatternBarsig(selPattern);
			int accentBeat = App.shortcuts.getPatternAccent(selPattern);
			
			PatternPropertiesDialog propsDialog = new PatternPropertiesDialog(currentName,currentLength,patternTimeSig,patternBarSig,accentBeat);
			propsDialog.ShowDialog();
			if(propsDialog.wasCancelled)
			{return;}
			
			App.shortcuts.setCompositionChanged(true);

			// Drops commands whose row index is at or past the new length. Example: shrinking from
			// 64 to 32 rows removes the commands at indexes 32 to 63.
			List<CompositionNode> patternTracks = selPattern.getChildren("Pattern Track");
			foreach(CompositionNode pTrack in patternTracks)
			{
				List<CompositionNode> patternCommands = pTrack.getChildren("Command");
				foreach(CompositionNode command in patternCommands)
				{
					if((int)(command.getAttribute("Index")) >= propsDialog.patternLength)
					{
						pTrack.removeChild(command);
					}
				}
			}

			// Cues for every pattern of this machine type that use the old name are renamed. This
			// has to run before the pattern's own name is overwritten below, because the
			// comparison reads that name.
			ArrayList machinePatterns = App.shortcuts.getMachineTypePatternCues(this.getSelectedMachineObj().machineType);
			foreach(CompositionNode machPatternCue in machinePatterns)
			{
				if(((string) machPatternCue.getAttribute("Pattern Name")).Equals(selPattern.getAttribute("Pattern Name")))
				{
					machPatternCue.setAttribute("Pattern Name",propsDialog.patternName);
				}
			}

			selPattern.setAttribute("Pattern Name",propsDialog.patternName);
			selPattern.setAttribute("Pattern Length",propsDialog.patternLength);
			selPattern.setAttribute("Pattern TimeSig",propsDialog.patternTimeSig);
			selPattern.setAttribute("Pattern Accent",propsDialog.patternAccent);
			selPattern.setAttribute("Pattern Barsig",propsDialog.patternBarSig);
			
			this.refreshPatternList();
			
			App.window.arrangementEditorRebuild();
		}
		

		/// <summary>
		/// Creates a pattern for the selected machine through the shortcuts layer; nothing happens
		/// when no machine is selected.
		/// </summary>
		private void newPattern_Clicked(object sender,EventArgs e)
		{
			if(this.getSelectedMachineObj() == null)
			{return;}

			MachineBase selMachine = this.getSelectedMachineObj();
			
			App.shortcuts.createNewPattern((MachineParameterisedBase) selMachine);

			this.refreshPatternList();
			
			App.window.arrangementEditorRebuild();
		}
		
		/// <summary>
		/// Adds a track to the selected pattern for the selected parameter group, naming it "Track
		/// #n" with the smallest n not already used in that group. Example: if group 2 already has
		/// "Track #1" and "Track #2", the scan fails at 1 and 2 and creates "Track #3". Group 0 is
		/// refused here.
		/// </summary>
		private void addTrack_Clicked(object sender,EventArgs e)
		{
			if(!this.patternHasTracks)
			{
				return;
			}
			if(this.getSelectedTrack() == null)
			{
				App.window.showMessage("First you must select from the track list the track grouping you want to create tracks for.","Select a track");
				
				return;
			}
			PatternTrackItem selTrackGroup = this.getSelectedTrackObj();
			int groupNum = selTrackGroup.groupNum;
			if(groupNum == 0){return;}
			
			if(this.getSelectedPattern() == null)
			{
				App.window.showMessage("You must create and/or select the pattern you wish to add the track to.","Wanna try that again dude?");
				return;
			}
			else
			{
				CompositionNode pattern = this.getSelectedPatternObj();

				List<CompositionNode> existingTracks = pattern.getChildren("Pattern Track");
				
				int curNum = 1;
				bool nameMatch = true;
				// Each pass rescans all existing tracks for the current candidate name; a match
				// bumps curNum and tries again.
				while(nameMatch)
				{
					nameMatch = false;
					foreach(CompositionNode existingTrack in existingTracks)
					{
						if(((int)(existingTrack.getAttribute("GroupNum"))).Equals(groupNum))
						{
							if(((string)(existingTrack.getAttribute("TrackName"))).Equals(("Track #"+curNum)))
							{
								nameMatch = true;
							}
						}
					}
					if(nameMatch)
					{
						curNum++;
						continue;
					}

					CompositionNode patternTrack = new CompositionNode("Pattern Track");
					patternTrack.setAttribute("GroupNum",groupNum);
					patternTrack.setAttribute("TrackName","Track #"+curNum);

					pattern.addChild(patternTrack);
					// Passing this as the sender rebuilds the columns and also homes the editor
					// cursor.
					this.refreshPattern(this);
					break;
				}
				return;
			}
		}
		/// <summary>
		/// Removes the track behind the editor column under the cursor. The column's parameter name
		/// gives the group, and group-0 columns cannot be removed. Only the first "Pattern Track"
		/// child with the same group and track name is removed, followed by a rebuild of the
		/// editor.
		/// </summary>
		private void remTrack_Clicked(object sender,EventArgs e)
		{
			if(this.patternEditor.GetCurrentColumn() == null)
			{
				return;
			}
			string parameterName = this.patternEditor.GetCurrentColumn().trackInfo.trackTarget.parameterName;
			MachineParameterisedBase machine = (MachineParameterisedBase) this.getSelectedMachineObj();
			MachineParameter[] parameters = machine.parameters;
			
			for(int x = 0; x < parameters.Length; x++)
			{
				MachineParameter parameter = parameters[x];
				if(parameter.parameterName.Equals(parameterName))
				{
					int groupNum = parameter.parameterGroup;
					if(groupNum == 0)
					{return;}
					
					if(!App.window.showQuestion("Are you sure you want to remove the track under the cursor?","Confirmation"))
					{return;}
					
					string trackName = patternEditor.GetCurrentColumn().trackInfo.trackName;
					
					CompositionNode trackHolder = this.getSelectedPatternObj();
					
					// The unfiltered child list is used, so the node name is checked explicitly
					// along with group and track name.
					ArrayList children = trackHolder.getChildren();
					for(int y = 0; y < children.Count; y++)
					{
						CompositionNode track = (CompositionNode) children[y];
						if(track.name.Equals("Pattern Track") && ((int)track.getAttribute("GroupNum")).Equals(groupNum) && trackName.Equals(track.getAttribute("TrackName")))
						{
							trackHolder.removeChild(track);
							this.refreshPattern(this);
							return;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Writes one edit from the grid into the track's "Command" nodes. With deleteCurrent set,
		/// the commands for this parameter at row yPos are removed first. The new value is then
		/// either a negative control code or a real value that adds a new command.
		/// </summary>
		private void patternEditor_DataChanged(object sender,DataChangedEventArgs e)
		{
			CompositionNode target = e.targetTrack.trackRoot;
			
			MachineParameter param = e.targetTrack.trackTarget;
			
			List<CompositionNode> commands = target.getChildren("Command");
			
			if(e.deleteCurrent)
			{
				foreach(CompositionNode command in commands)
				{
					if(((string) command.getAttribute("Parameter")).Equals(param.parameterName) && ((int)command.getAttribute("Index")).Equals(e.yPos))
					{
						target.removeChild(command);
					}
				}
			}
			
			int commandValue = 0;
			// Note columns deliver a NoteEvent and other columns a boxed int; both reduce to one
			// integer so the control codes can be checked for either kind of column.
			if(e.newValue is NoteEvent)
			{commandValue = ((NoteEvent) e.newValue).note;}
			else
			{commandValue = ((int) e.newValue);}
			
			if(commandValue < 0)
			{
				// An empty value adds nothing, so a call that only needs the deletion above ends
				// here.
				if(commandValue == PatternEditor.VALUE_EMPTY)
				{}
				else if(commandValue == PatternEditor.VALUE_BACKSPACE)
				{
					// Backspace shifts this parameter's later commands up one row: indexes greater
					// than yPos are decremented.
					for(int x = 0; x < commands.Count; x++)
					{
						CompositionNode command = commands[x];
						if(!((string) command.getAttribute("Parameter")).Equals(param.parameterName))
						{continue;}
						
						int index = (int) command.getAttribute("Index");
						if(index > e.yPos)
						{
							command.setAttribute("Index",index - 1);
						}
					}
				}
				else if(commandValue == PatternEditor.VALUE_INSERT)
				{
					// Insert shifts this parameter's commands at or after yPos down one row, and
					// drops any command pushed past the end. Example: with a length of 16, a
					// command at index 15 would move to 16, so it is removed.
					int patternLength = (int) e.targetTrack.patternDef.getAttribute("Pattern Length");

					for(int x = 0; x < commands.Count; x++)
					{
						CompositionNode command = commands[x];
						
						if(!((string) command.getAttribute("Parameter")).Equals(param.parameterName))
						{continue;}
						
						int index = (int) command.getAttribute("Index");
						
						if(index >= e.yPos)
						{
							if(index + 1 >= patternLength)
							{
								target.removeChild(command);
							}
							else
							{
								command.setAttribute("Index",index + 1);
							}
						}
					}
				}
				else if(commandValue == PatternEditor.VALUE_OFF)
				{
					// A note-off is stored as a command whose value is the negative code itself,
					// together with the NoteEvent's fine-tune, so this code expects a NoteEvent
					// value.
					CompositionNode note = new CompositionNode("Command");
					note.setAttribute("Index",e.yPos);
					note.setAttribute("Parameter",param.parameterName);
					note.setAttribute("Value",commandValue);
					note.setAttribute("Note Finetune",((NoteEvent) e.newValue).fineTune);
					target.addChild(note);
				}
				else
				{
					throw new Exception("command unknown");
				}
			}
			else
			{
				// Real values are stored per format: discrete values stay unscaled, other value
				// columns are divided by 9999 (for example 4999 becomes about 0.49995), booleans
				// become true when above zero, and notes keep the note number and fine-tune.
				CompositionNode command = new CompositionNode("Command");
				command.setAttribute("Index",e.yPos);
				command.setAttribute("Parameter",param.parameterName);
				if(e.colFormat == ColumnFormat.Value)
				{
					if(param.parameterType == ParameterType.Discrete)
					{
						command.setAttribute("Value",e.newValue);
					}
					else
					{
						command.setAttribute("Value",(((int) e.newValue) / 9999.0f));
					}					
				}
				else if(e.colFormat == ColumnFormat.Boolean)
				{
					command.setAttribute("Value",(((int) e.newValue) > 0));
				}
				else if(e.colFormat == ColumnFormat.Note)
				{
					command.setAttribute("Value",commandValue);
					command.setAttribute("Note Finetune",((NoteEvent) e.newValue).fineTune);
				}
				else
				{
					throw new Exception("Format not supported");
				}
				
				// The interpreted command is sent to the machine for immediate playback before it
				// is added to the track.
				App.audio.triggerRealTime(this.getSelectedMachineObj(),param.interpretCommand(command,e.targetTrack.trackName,null));
				
				target.addChild(command);
			}			
		}
		
		/// <summary>
		/// Key events are forwarded unchanged to the grid editor.
		/// </summary>
		internal void keyPress(Gdk.EventKey evnt)
		{
			patternEditor.keyPress(evnt);
		}
		
		internal void keyRelease(Gdk.EventKey evnt)
		{
			patternEditor.keyRelease(evnt);
		}
	}
	
	/// <summary>
	/// A track-list row: the group number for a parameter group and the joined parameter names
	/// shown through ToString.
	/// </summary>
	class PatternTrackItem
	{
		public int groupNum;
		public string groupName;
		
		public PatternTrackItem(string name, int num)
		{
			this.groupName = name;
			this.groupNum = num;
		}
		
		public override string ToString()
		{
			return this.groupName;
		}
	}
}
