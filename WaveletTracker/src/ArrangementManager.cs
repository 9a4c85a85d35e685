using System;
using System.Collections;
using System.Collections.Generic;
using Gtk;
using Wavelet_Tracker;

namespace Wavelet_Tracker
{
    /// <summary>
    /// The arrangement page. Its editor columns are the machine tracks, then the two tempo master
    /// tracks, beside a machine list and the patterns of the selected machine's type. Edits are
    /// written straight into the composition tree.
    /// </summary>
    public class ArrangementManager:HPaned
	{
		public PatternEditor        arrangementEditor;
		private ListStore              patternList;
		private TreeView              patternListWidget;
		private ListStore              machineList;
		private TreeView              machineListWidget;
		private bool                  dontFireIndexChangedRefresh;
		
		/// <summary>
		/// A basic constructor for the arrangement manager.
		/// </summary>
		public ArrangementManager()
		{
			arrangementEditor=new PatternEditor();
			arrangementEditor.DataChanged+=new PatternEditor.DataChangedEventHandler(arrangementEditor_DataChanged);
			arrangementEditor.ColumnChanged+=new PatternEditor.ColumnChangedEventHandler(arrangementEditor_ColumnChanged);
			arrangementEditor.WidthRequest=500;
			Pack1(arrangementEditor,true,true);
			
			VPaned rightMenu=new VPaned();
			
			// top-hand pane of the right-hand side menu
			VBox topRightMenu=new VBox();
			
			ScrolledWindow scroller=new ScrolledWindow();
        	scroller.WidthRequest=200;
			// Column 1 holds the MachineBase itself. getSelectedMachine and
			// arrangementEditor_ColumnChanged read it back from there.
			machineList=new ListStore(typeof(string),typeof(object));
			machineListWidget=new TreeView(machineList);
        	machineListWidget.AppendColumn("Machines",new CellRendererText(),"text",0);
			machineListWidget.CursorChanged+=new EventHandler(machineList_CursorChanged);
			machineListWidget.EnableSearch=false;
        	machineListWidget.HeightRequest=200;
        	scroller.Add(machineListWidget);
			topRightMenu.PackStart(scroller,true,true,0);

			Button button = new Button("Add Track");
			button.Clicked+=new EventHandler(addTrack_Clicked);
			topRightMenu.PackStart(button,false,true,0);
			button=new Button("Remove Track");
			button.Clicked+=new EventHandler(removeTrack_Clicked);
			topRightMenu.PackStart(button,false,true,0);
			
			rightMenu.Pack1(topRightMenu,true,true);
			
			// bottom-hand pane of the right-hand side menu
			scroller=new ScrolledWindow();
			scroller.WidthRequest=200;
        	// Column 0 is a 1-based count among the listed patterns, and column 1 is the pattern
        	// name.
        	patternList=new ListStore(typeof(string),typeof(string));
			patternListWidget=new TreeView(patternList);
        	patternListWidget.AppendColumn("Key",new CellRendererText(),"text",0);
			patternListWidget.AppendColumn("Pattern",new CellRendererText(),"text",1);
			patternListWidget.EnableSearch=false;
        	patternListWidget.HeightRequest=200;
        	scroller.Add(patternListWidget);
			
			rightMenu.Pack2(scroller,false,true);
			
			Pack2(rightMenu,false,true);
		}
		
		/// <summary>
		/// Removes the current track
		/// </summary>
		private void removeTrack_Clicked(object sender, EventArgs e)
		{
		    PatternEditorColumn column=arrangementEditor.GetCurrentColumn();
		    string trackName=column.trackInfo.trackName;
		    string machineName=column.trackInfo.trackTarget.parameterName;
		    if(!App.window.showQuestion("Do you want to remove the track '"+trackName+"' for machine '"+machineName+"'?",
		            "Confirmation")) {
		        return;
		    }
		    
			// Removal goes by machine and track name. initialise then rebuilds the lists and
			// columns and sends the cursor home.
			App.shortcuts.removeArrangementTrackCues(machineName, trackName);
			
			initialise();
		}
		
		
		/// <summary>
		/// Work out what isn't taken and add one
		/// </summary>
		private void addTrack_Clicked(object sender, EventArgs e)
		{
			if(getSelectedMachine()==null) {
				App.window.showMessage("First you must select from the list the machine that you want to add a track for.","Select a machine...");
				return;
			}
			MachineBase machineImpl=getSelectedMachine();
			CompositionNode arrangement = App.shortcuts.getArrangementRoot();
			CompositionNode machineCommands=arrangement.getChild("Machine Commands");
			ArrayList children=machineCommands.getChildren();
			
			ArrayList trackNameList=new ArrayList();
			for(int i=0; i<children.Count; i++) {
				CompositionNode child=(CompositionNode)children[i];
				if(((string)child.getAttribute("Machine Name")).Equals(machineImpl.machineName)) {
					trackNameList.Add((string)child.getAttribute("Track Name"));
				}
			}

			// now work out what the next free trackname is
			string name="Track #1";
			// Tries Track #1, #2 and so on until none of this machine's tracks uses the name. With
			// #1 and #3 taken, the new track gets #2. Only tracks of the same machine are
			// compared.
			int nameNumber=1;
			bool clash=true;
			while(clash) {
				clash=false;
				for(int j=0; j<trackNameList.Count; j++) {
					if(((string)trackNameList[j]).Equals(name)) {
						clash=true;
					}
				}
				if(clash) {
					nameNumber++;
					name="Track #"+nameNumber;
				}
			}

			// now insert the machines and patterns
			CompositionNode newTrack=new CompositionNode("Machine Track");
			newTrack.setAttribute("Track Name",name);
			newTrack.setAttribute("Machine Name",machineImpl.machineName);
			// The new track starts with no commands. setupColumns rebuilds every column so it
			// appears.
			machineCommands.addChild(newTrack);
			
			setupColumns();
		}

		/// <summary>
		/// Clears all of the columns from the tree.
		/// </summary>
		public void initialise()
		{	
			Logger.write("Arrangement manager initialising.","Arrangement Manager");

			refreshMachineList();
			refreshPatternList();
			arrangementEditor.clearColumns();
			setupColumns();
			arrangementEditor.cursorHome();
		}
		
		public void setTickDisplay(int tickTime) {
		    arrangementEditor.highlightRow(tickTime);
		}
		
		/// <summary>
		/// Rebuilds the machine list.
		/// </summary>
		public void refreshMachineList()
		{
			// empty the list
			machineList.Clear();
			
			ArrayList machines=App.shortcuts.getMachines();
			for(int i=0; i<machines.Count; i++) {
				CompositionNode machine=(CompositionNode)machines[i];
				string machineName=(string)machine.getAttribute("Machine Name");
				MachineBase machineImpl=App.audio.findMachineReflection(machineName);
				// findMachineReflection must find every machine in the composition. Its
				// machineName, not the stored attribute, is shown.
				machineList.AppendValues(machineImpl.machineName, machineImpl);
			}
		}
		
		/// <summary>
		/// This method is called whenever the machine list selects are moved.
		/// </summary>
		/// <param name="o">The object calling the method. In this case the treeview list.</param>
		/// <param name="args">The arguments are nothing in this case.</param>
		private void machineList_CursorChanged (object o, EventArgs args)
		{
			MachineBase machineImpl=getSelectedMachine();
			if(machineImpl==null) {
				return;
			}
			refreshPatternList();
			// The flag set by arrangementEditor_ColumnChanged is only cleared here. The pattern
			// list is refreshed either way.
			if(dontFireIndexChangedRefresh) {
				dontFireIndexChangedRefresh=false;
			}
		}
		

		/// <summary>
		/// Gets the currently selected machine object from the machine list.
		/// </summary>
		/// <returns>The machine object currently selected, or null if no machine is selected.</returns>
		private MachineBase getSelectedMachine() {
			TreePath path=null; 
			TreeViewColumn column=null; 
			machineListWidget.GetCursor(out path,out column);
			MachineBase machineImpl=null;
			TreeIter iter;
			// With no cursor row, GetIter fails and null is returned.
			if(machineList.GetIter(out iter, path))
			{
				machineImpl=(MachineBase)machineList.GetValue(iter, 1);
			}
			return machineImpl;
		}
		
		
		/// <summary>
		/// Refreshes the pattern list in the user interface
		/// </summary>
		public void refreshPatternList() {
			patternList.Clear();
			MachineBase machineImpl=getSelectedMachine();
			if(machineImpl==null) {
				return;
			}
			
			ArrayList patterns=App.shortcuts.getPatterns();
			int index=1;
			for(int i=0; i<patterns.Count; i++) {
				CompositionNode pattern=(CompositionNode)patterns[i];
				string type=(string)pattern.getAttribute("Pattern Type");
				// Patterns with no Pattern Type are never listed.
				if(type!=null && type.Equals(machineImpl.machineType)) {
					string name=(string)pattern.getAttribute("Pattern Name");
					patternList.AppendValues(""+index,name);
					index++;
				}
			}
			
		}

		
		/// <summary>
		/// Adds all of the columns to the column, ignoring previous columns.
		/// This will be called once the machine reloads from a file.
		/// </summary>
		public void setupColumns()
		{
			int rows=App.shortcuts.getArrangementLength();
			int timeSig=App.shortcuts.getArrangementBarSig();
			int accentBeat=App.shortcuts.getArrangementAccent();
			int barSig=App.shortcuts.getArrangementSectionSig();
			arrangementEditor.SetRowCount(rows);
			arrangementEditor.accentBeat=accentBeat;
			arrangementEditor.timeSig=timeSig;
			arrangementEditor.barSig=barSig;
			
			ArrayList tracks=App.shortcuts.getMachineTracks();
			int noTracks=tracks.Count;
			// The scroll position is kept across the rebuild and restored at the end, clamped to
			// the new row range.
			int pos=(int)arrangementEditor.hScrollBar.Value;

			arrangementEditor.clearColumns();
			arrangementEditor.SetRowCount(App.shortcuts.getArrangementLength());
            
            CompositionNode root=App.shortcuts.getArrangementRoot();
            
			for(int i=0; i<noTracks; i++)
			{
				CompositionNode track=(CompositionNode)tracks[i];
				string machineName=(string)track.getAttribute("Machine Name");
				string trackName=(string)track.getAttribute("Track Name");
				// Machine track columns show pattern names, 12 wide. Their parameter name is the
				// machine name, which arrangementEditor_DataChanged and
				// arrangementEditor_ColumnChanged use to find the track and machine.
				PatternEditorColumn column = arrangementEditor.AddColumn(ColumnFormat.Text,12, 
				                     new EditingTrack(
				                       track,
				                       new MachineParameterDummy(machineName,ParameterType.Pattern),
				                       trackName, root));
				arrangementEditor.refreshColumn(column);
			}

			// now add the master tracks
			ArrayList masterTracks=App.shortcuts.getMasterTracks();
			for(int i=0; i<masterTracks.Count; i++)
			{
				CompositionNode track=(CompositionNode)masterTracks[i];
				
				// Only the two tempo tracks get columns. The parameter name equals the node name,
				// which is how arrangementEditor_DataChanged finds a master track.
				if(track.name.Equals("Tempo TPDB")) {
					PatternEditorColumn column=arrangementEditor.AddColumn(ColumnFormat.Integer,4, 
				    	                 new EditingTrack(
				        	               root,
				            	           new MachineParameterDummy("Tempo TPDB",ParameterType.Tempo),
				                	       track.name, root));
					
					arrangementEditor.refreshColumn(column);
				}
				if(track.name.Equals("Tempo BPDM")) {
					PatternEditorColumn column=arrangementEditor.AddColumn(ColumnFormat.Integer,4, 
				    	                 new EditingTrack(
				        	               root,
				            	           new MachineParameterDummy("Tempo BPDM",ParameterType.Resolution),
				                	       track.name, root));
					
					arrangementEditor.refreshColumn(column);
				}
			}

			
			arrangementEditor.hScrollBar.Value=Math.Min(pos,Math.Max(arrangementEditor.numRows()-1,0));
		}
		
		
		/// <summary>
		/// This method is called whenever the pattern editor has its data changed inside.
		/// </summary>
		/// <param name="sender">This is the instance of the pattern editor in this case.</param>
		/// <param name="e">An instance of DataChangedEventArgs. This gives the details of what
		/// has changed.</param>
		private void arrangementEditor_DataChanged (object sender, DataChangedEventArgs e)
		{
			string parameterName=e.targetTrack.trackTarget.parameterName;
			string trackName=e.targetTrack.trackName;
			int ypos=e.yPos;
			CompositionNode arrangement=App.shortcuts.getArrangementRoot();
			CompositionNode machineCommands=arrangement.getChild("Machine Commands");
			CompositionNode masterCommands=arrangement.getChild("Master Commands");
			
			// Machine tracks are searched before master tracks. A machine track matches on Track
			// Name and Machine Name, a master track on its node name.
			List<CompositionNode> targetTracks=machineCommands.getChildren("Machine Track");
			foreach(CompositionNode n in masterCommands.getChildren()) {
				targetTracks.Add(n);
			}
			
			bool master=false;
			
			CompositionNode track=null;
			ArrayList children=null;
			object dataToUse=null;
			for(int i=0; i<targetTracks.Count; i++) {
				track=targetTracks[i];
				if(trackName.Equals(track.getAttribute("Track Name")) &&
				    parameterName.Equals(track.getAttribute("Machine Name"))) {
				    children= track.getChildren();
				    // Machine tracks take a string and master tracks an int. The cast throws if
				    // newValue has the other type.
				    dataToUse=(string)e.newValue;
					// Ends the loop at the first match, leaving track on the matched node.
					i=targetTracks.Count;
				} else
				if(track.name.Equals(parameterName)) {
					children=track.getChildren();
					dataToUse=(int)e.newValue;
					master=true;
					i=targetTracks.Count;
				}
			}
			
			if(children==null) {
				App.window.showMessage("Not found:"+parameterName,"arr ed");
				return;
			}

			// first of all remove any previous command
			for(int i=0; i<children.Count; i++) {
				CompositionNode rowEvent=(CompositionNode)children[i];
				if(rowEvent.getAttribute("Index").Equals(ypos) &&
				    e.deleteCurrent) {
				    track.removeChild(rowEvent);
					children.RemoveAt(i);i--;
				}
			}

			if(master) {
			    int value=(int)dataToUse;
			    
			    
			    
			    // hold command
			    if(value==-1) return;
			    // -2: remove step command
			    else if(value==-2) {
			        // Moves every later command up one row. The command at ypos stays unless it
			        // was deleted above.
			        for(int i=0; i<children.Count; i++) {
						CompositionNode rowEvent=(CompositionNode)children[i];
						int index=(int)rowEvent.getAttribute("Index");
						if(index>ypos) {
						    rowEvent.setAttribute("Index",index-1);
						}
					}
			        return;
			    // -3: insert step command
			    } else if(value==-3) {
			        // Moves commands at or below ypos down one row. One already on the last row is
			        // removed instead: with 16 rows, row 14 goes to 15 and row 15 is dropped.
			        for(int i=0; i<children.Count; i++) {
						CompositionNode rowEvent=(CompositionNode)children[i];
						int index=(int)rowEvent.getAttribute("Index");
						if(index>=ypos) {
							if(index<App.shortcuts.getArrangementLength()-1) {
						    	rowEvent.setAttribute("Index",index+1);
							} else {
						        track.removeChild(rowEvent);
							}
						}
					}
			        return;
			    } else {
			        // The attribute is named after the track ("Tempo TPDB" or "Tempo BPDM"), which
			        // is the name TickGenerator reads the value under.
			        CompositionNode rowEvent=new CompositionNode("Track Command");
			        rowEvent.setAttribute("Index",ypos);
			        rowEvent.setAttribute(parameterName, dataToUse);
			        track.addChild(rowEvent);
			    }
			} else {
			    string patternName=(string)dataToUse;
                // leave if this is a blank setting
                if(patternName.Equals("")) {
                    return;
                }
			
    			// dealing with special character sequence to move commands down
    			if(patternName.Equals("#SPECIALBACKSPACESTRING#")) {
    			    for(int i=0; i<children.Count; i++) {
    					CompositionNode rowEvent=(CompositionNode)children[i];
    					int index=(int)rowEvent.getAttribute("Index");
    					if(index>ypos) {
    					    rowEvent.setAttribute("Index",index-1);
    					}
    				}
    			    return;
    			} else
    			// dealing with special character sequence to move commands down
    			if(patternName.Equals("#SPECIALINSERTSTRING#")) {
    			    for(int i=0; i<children.Count; i++) {
    					CompositionNode rowEvent=(CompositionNode)children[i];
    					int index=(int)rowEvent.getAttribute("Index");
    					if(index>=ypos) {
							if(index<App.shortcuts.getArrangementLength()-1) {
						    	rowEvent.setAttribute("Index",index+1);
							} else {
						        track.removeChild(rowEvent);
							}
    					}
    				}
    			    return;
    			}
	
    		    // Pattern commands store the name under "Pattern Name".
    		    CompositionNode newEvent=new CompositionNode("Track Command");
    		    newEvent.setAttribute("Index",ypos);
    		    newEvent.setAttribute("Pattern Name", patternName);
    		    track.addChild(newEvent);
			}
		}
		
		/// <summary>
		/// This method is called when the tracker view changes selected track.
		/// </summary>
		/// <param name="sender">The object that invoked this event - in this case the tracker view.</param>
		/// <param name="e">Extra data for the event, containing the track it was changed to.</param>
		private void arrangementEditor_ColumnChanged (object sender, ColumnChangedEventArgs e)
		{
			// Selects the list row whose machine name equals the column's parameter name. If no
			// row matches, the list is left as it was.
			string trackTarget=e.column.trackInfo.trackTarget.parameterName;
			if(trackTarget==null) return;
			TreeIter iter;
			if(machineList.GetIterFirst(out iter)) {
				while(machineList.IterIsValid(iter)) {
					MachineBase mb=(MachineBase)machineList.GetValue(iter,1);
					if(mb.machineName.Equals(trackTarget)) {
						// Set before SetCursor, which raises CursorChanged.
						dontFireIndexChangedRefresh=true;
						machineListWidget.SetCursor(machineList.GetPath(iter),null,true);
						return; // found it
					}
					// Past the last row the iter turns invalid, ending the loop.
					machineList.IterNext(ref iter);
				}
			}
		}

		internal int getStartMarker()
		{
			return arrangementEditor.startMarker;
		}

		internal int getEndMarker()
		{
			return arrangementEditor.endMarker;
		}

		internal void keyPress(Gdk.EventKey evnt)
		{
			arrangementEditor.keyPress(evnt);
		}
		internal void keyRelease(Gdk.EventKey evnt)
		{
			arrangementEditor.keyRelease(evnt);
		}
	}
}
