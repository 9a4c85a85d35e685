using System;
using System.Collections;
using Gtk;
using Wavelet_Tracker;

namespace Wavelet_Tracker {
	/// <summary>
	/// Machine code editor: code text on the left, machine list on the right. fileChanged marks
	/// unsaved edits to the text, and editingItem/editListPath record which machine the text came
	/// from.
	/// </summary>
	public class MachineManager:HPaned {
		private bool fileChanged;
        private MachineDefinition editingItem;
        private TreePath editListPath;
		private ListStore        machineList;
		private TreeView        machineListWidget;
		private TextBuffer        textbuffer;
		
		/// <summary>
		/// A basic constructor for the machine manager.
		/// </summary>
		public MachineManager()
		{
			VBox leftside=new VBox();
			// start at the top as normal
			
			// we'll sort out the load/save buttons in a mo
			// stored in a hbox, after all
			
			HBox buttonBox=new HBox();
			// PackEnd fills from the right, so the buttons read left to right as Test, Reload,
			// Save As, Save.
			Button button=new Button("Save");
			button.Clicked+=new EventHandler(save_Clicked);
			buttonBox.PackEnd(button,false,false,5);
			button=new Button("Save As...");
			button.Clicked+=new EventHandler(saveAs_Clicked);
			buttonBox.PackEnd(button,false,false,5);
			button=new Button("Reload");
			button.Clicked+=new EventHandler(reload_Clicked);
			buttonBox.PackEnd(button,false,false,5);
											
			button=new Button("Test");
			button.Clicked+=new EventHandler(test_Clicked);
			buttonBox.PackEnd(button,false,false,5);
			
			leftside.PackStart(buttonBox,false,true,0);
			
			ScrolledWindow scroller=new ScrolledWindow();
			scroller.WidthRequest=500;
			textbuffer=new TextBuffer(new TextTagTable());
			textbuffer.Text="Double click on a machine to view the code.";
			TextView textarea=new TextView(textbuffer);
			// Hooked after the placeholder text is set, so the placeholder doesn't count as a
			// change.
			textbuffer.Changed+=new EventHandler(textbuffer_Changed);
			scroller.Add(textarea);
			leftside.PackStart(scroller,true,true,0);
			leftside.WidthRequest=500;
			
			Pack1(leftside,true,true);
			
			VPaned vertical = new VPaned();
			VBox rightside=new VBox();

        	scroller=new ScrolledWindow();
        	scroller.WidthRequest=200;
			// Column 0 holds the display text and column 1 the MachineDefinition; the handlers
			// below read column 1.
			machineList=new ListStore(typeof(string),typeof(object));
			machineListWidget=new TreeView(machineList);
        	machineListWidget.AppendColumn("Machines",new CellRendererText(),"text",0);
			machineListWidget.RowActivated+=new RowActivatedHandler(machineList_RowActivated);
        	scroller.Add(machineListWidget);
        	rightside.PackStart(scroller,true,true,0);
			
			button=new Button(new Label("Refresh"));
			button.Clicked+=new EventHandler(refresh_Clicked);
			rightside.PackStart(button,false,true,0);
			
			button=new Button(new Label("New"));
			button.Clicked+=new EventHandler(new_Clicked);
			rightside.PackStart(button,false,true,0);
			
			button=new Button(new Label("Delete"));
			button.Clicked+=new EventHandler(delete_Clicked);
			rightside.PackStart(button,false,true,0);
			
			vertical.Add1(rightside);
						
        	Pack2(vertical,false,true);
		}
		
		/// <summary>
		/// Rebuilds the machine list.
		/// </summary>
		public void initialise()
		{	
			Logger.write("Machine manager initialising.","Machine Manager");

			refreshMachineList();
		}
		
		/// <summary>
		/// Rebuilds the machine list.
		/// </summary>
		private void refreshMachineList()
		{
			// empty the list
			machineList.Clear();

			// The failure catalogue's entries come first, then the machine catalogue, so row paths
			// follow that order.
			ArrayList machines=App.machines.getFailureCatalogue();
			for(int i=0; i<machines.Count; i++) {
				MachineDefinition machine=(MachineDefinition)machines[i];
				machineList.AppendValues(machine.ToString(),machine);
			}
			
			machines=App.machines.getMachineCatalogue();
			for(int i=0; i<machines.Count; i++) {
				MachineDefinition machine=(MachineDefinition)machines[i];
				machineList.AppendValues(machine.ToString(),machine);
			}
		}
		
		private void textbuffer_Changed (object sender, EventArgs e)
		{
			fileChanged=true;
		}
		
		/// <summary>
		/// This method is called whenever the machine list selects are moved.
		/// </summary>
		/// <param name="o">The object calling the method. In this case the treeview list.</param>
		/// <param name="args">The arguments describing what happened. In this case a new row selected for edit.</param>
		private void machineList_RowActivated (object o, RowActivatedArgs args)
		{
		    // A null args (from Reload) reopens the machine already being edited.
		    TreePath path=editListPath;
			if(args!=null) {
			    path=args.Path;
		    }
			if(fileChanged) {
			    // check we want to change the files...
			    if(editListPath==null || path.Compare(editListPath)!=0) {
				    if(App.window.showQuestion("Are you sure you want to load the code for another machine?\n\nThis will discard the changes you have made to the machine code currently showing.","File Changed")) {
				        // this one returned yes, leave the path currently set and load the file
				    } else {
				        // the question returned no, so reselect it back to the other one
                        machineListWidget.SetCursor(editListPath,machineListWidget.Columns[0],false);
                        return;
				    }
                } else {
                    // the same file is already showing with changes, so keep them
                    return;
                }
			}
			MachineDefinition machineImpl=null;
			TreeIter iter;
			if(path!=null && machineList.GetIter(out iter,path))
			{
				machineImpl=(MachineDefinition)machineList.GetValue(iter, 1);
			}
			// if the above didn't work go for the default
			if(machineImpl!=null) {
				// This is shown if the file can't be opened or read; the machine still becomes the
				// one being edited.
				string text="[READ ERROR]";
				editListPath = path.Copy();
				editingItem = machineImpl;
				try {
					System.IO.StreamReader reader=System.IO.File.OpenText(machineImpl.machineFilename);
					text=reader.ReadToEnd();
					reader.Close();
				} catch(Exception) {
				}
				// note the box may not be showing the relevant machine...
				textbuffer.Clear();
				textbuffer.InsertAtCursor(text);
				// Reset after inserting, since the insert itself fires Changed and sets
				// fileChanged.
				fileChanged=false;
			}
		}

		/// <summary>
		/// Gets the path (i.e. {2}) of the row in the machine list store which is currently selected
		/// </summary>
		/// <returns>The path of the row.</returns>
		private TreePath getSelectedMachine() {
			TreePath path=null; 
			TreeViewColumn column=null; 
			// The path stays null when nothing is selected.
			machineListWidget.GetCursor(out path,out column);
			return path;
		}

		/// <summary>
		/// Gets the currently selected machine definition object from the machine list.
		/// </summary>
		/// <returns>The machine definition object currently selected, or null if no machine is selected.</returns>
		private MachineDefinition getSelectedMachineObj() {
			MachineDefinition machine=null;
			TreeIter iter;
			TreePath path = getSelectedMachine();
			if(machineList.GetIter(out iter, path))
			{
				machine=(MachineDefinition)machineList.GetValue(iter, 1);
			}
			return machine;
		}
		

		/// <summary>
		/// This method is called when the refresh button is pressed.
		/// </summary>
		/// <param name="sender">The object calling the method. In this case the refresh button.</param>
		/// <param name="e">The arguments describing what happened. In this case nothing.</param>
		private void refresh_Clicked (object sender, EventArgs e) {
            // The catalogue is rebuilt before the list, and compositions are refreshed afterwards,
            // since machines may have been added, changed or removed.
            App.machines.initialise();
			initialise();
			App.compositionChangedRefresh();
		}
		
		private void saveAs_Clicked (object o, EventArgs args)
		{
			if(!App.window.showQuestion("Are you sure you want to save the file under a different name?\r\n\r\nIf you are creating a new machine, make sure you have set the machine type and author fields for your machine. If you are revising a machine, make sure you have incremented the version number of the machine before you release the new version.","Saving Machine - PLEASE READ CAREFULLY")) {
			    return;
			}
			string fileName=App.window.chooseSaveFile("*.machine",MachineCatalogue.machinePath);
			if(fileName!=null) {
				saveFile(fileName);
			}
		}

		private void save_Clicked (object o, EventArgs args) {
			// Save does nothing unless the text changed since it was loaded or last saved.
			if(fileChanged) {
			    // no machine loaded: there is no file to save over
			    if(editingItem==null) {
			        saveAs_Clicked(o,args);
			        return;
			    }
			    if(!App.window.showQuestion("Are you ABSOLUTELY SURE you want to save the code for this machine over the top of an old machine file?\r\n\r\nThis will overwrite the code for this machine, and may render old compositions (either your own or otherwise) that use this machine UNPLAYABLE, as well as making your own compositions that use this new machine unplayable by other people. If you are creating a fixed or improved version of the machine, you should increment the version number on the machine before saving. It is also advised that you retain old copies of machines since you may wish to play compositions that use older versions of the machine.\r\n\r\nIn short, unless you are in the process of developing a machine and are aware of the above responsibilities for machine coders, you should answer NO.\r\n\r\nThen you may either create your new machine using this one as a template, or increment the version of this machine and use 'SAVE AS' to create a new version of the machine.","Saving Machine - PLEASE READ CAREFULLY")) {
			        return;
			    }
				// Overwrites the file the current machine was loaded from.
				string fileName=editingItem.machineFilename;
				saveFile(fileName);
			}
		}
		
		private void saveFile(string fileName) {
			// CreateText empties an existing file or makes a new one; fileChanged is cleared only
			// after the write completes.
			System.IO.StreamWriter o=System.IO.File.CreateText(fileName);
			o.Write(textbuffer.Text);
			o.Close();
			fileChanged=false;
		}

		private void reload_Clicked (object o, EventArgs args) {
			if(fileChanged && !App.window.showQuestion("Are you sure you want to revert to the last saved version of the file and lose your changes?","Reload Machine")) {
			    return;
			}
			// Cleared first so the handler below doesn't ask again, and simply reloads the file at
			// editListPath.
			fileChanged=false;
			machineList_RowActivated(null,null);
		}

		private void test_Clicked (object o, EventArgs args) {
			// Compiles the text under a test name without saving; only the error string is shown.
			MachineDefinition machine=MachineCatalogue.getDefFromString(textbuffer.Text, "[TEST]");
			App.window.showMessage(machine.errorString,"Compiler Results");
		}

		private void new_Clicked (object o, EventArgs args) {
			NewMachineDialog d=new NewMachineDialog();
			int id=d.Run();
			d.Destroy();
			if(id!=(int)ResponseType.Ok) {
				return;
			}
			string path = MachineCatalogue.getMachineDirectory()+System.IO.Path.DirectorySeparatorChar+d.machineName+".machine";
			// An existing machine file is never overwritten from here.
			if(System.IO.File.Exists(path)) {
			    App.window.showMessage("The name you chose is already in use. Please try again.","Can't create file.");
			    return;
			}
			System.IO.StreamWriter s=System.IO.File.CreateText(path);
			// Any other machine type leaves the new file empty.
			if(d.machineType.Equals("Event Based")) {
			    s.Write(MachineCatalogue.getBasicMachineText("default"));
			} else
			if(d.machineType.Equals("Simple PCM")) {
			    s.Write(MachineCatalogue.getBasicMachineText("simple"));
			}
			s.Close();
			fileChanged=false;
			// The refresh rebuilds the catalogue so the new file appears in the list.
			refresh_Clicked(null,null);
		}
		
		private void delete_Clicked (object o, EventArgs args) {
		    MachineDefinition machine = getSelectedMachineObj();
		    if(machine==null)
		        return;
		    if(!App.window.showQuestion("Do you want to delete the code for '"+machine.toShortString()+"'?\n\nThis may render old compositions (either your own or otherwise) that use this machine UNPLAYABLE.","Delete Machine?")) 
		        return;
		    
		    // The file is deleted at once; the refresh then drops it from the catalogue and the
		    // list.
		    System.IO.File.Delete(machine.machineFilename);
		    refresh_Clicked(null,null);
		}

		private void categoriseButton_Click(object sender, EventArgs e)
		{
			App.window.showMessage("TODO: The idea here is that the user can select a category from the tree view and move the machine into it.","TODO");
		}
	}
}
