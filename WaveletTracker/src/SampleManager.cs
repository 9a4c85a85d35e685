/*
 * Shows the sample bank as a list of 1000 slots beside an editor area, and lets the user load,
 * create or clear the sample in the selected slot. Moving the list cursor tears down the current
 * editor and builds a new one chosen by the selected sample's sampleType string. The Load, New and
 * Clear handlers change App.samples, mark the composition as changed and call initialise. Its
 * refresh rebuilds every row and puts the cursor back, which in turn rebuilds the editor.
 */
using System;
using Gtk;
using Gdk;
using GLib;

namespace Wavelet_Tracker {
	public class SampleManager : HPaned {
		TreeView sampleListWidget;
		ListStore sampleList;
		VPaned editorArea;

		public SampleManager() {

			VBox vBox = new VBox();

			HBox hBox = new HBox();
			Button b = new Button("Load");
			b.Clicked += new EventHandler(load_Clicked);
			hBox.PackEnd(b, false, false, 5);
			b = new Button("New");
			b.Clicked += new EventHandler(new_Clicked);
			hBox.PackEnd(b, false, false, 5);
			b = new Button("Clear");
			b.Clicked += new EventHandler(clear_Clicked);
			hBox.PackEnd(b, false, false, 5);
			
			vBox.PackStart(hBox, false, true, 0);

			editorArea = new VPaned();
			vBox.PackStart(editorArea, true, true, 0);
			
			vBox.WidthRequest = 500;

			this.Pack1(vBox, true, true);

			ScrolledWindow scrollList = new ScrolledWindow();
			
			scrollList.WidthRequest = 200;
			
			
			
			// The columns are slot number, display text and the Sample itself, and only the first
			// two are shown. Empty slots are appended with only two values, which the editor and
			// Clear treat as having no sample.
			sampleList = new ListStore(typeof(int), typeof(string), typeof(object));
			sampleListWidget = new TreeView(sampleList);

			sampleListWidget.AppendColumn("Index", new CellRendererText(), "text", 0);
			sampleListWidget.AppendColumn("Samples", new CellRendererText(), "text", 1);

			sampleListWidget.CursorChanged += new EventHandler(sampleList_CursorMoved);
			
			scrollList.Add(sampleListWidget);

			this.Pack2(scrollList, false, true);
		}

		private void sampleList_CursorMoved(object sender, EventArgs e) {
			// Both editor panes are destroyed first so the previous editor's widgets never remain
			// beside the new one.
			if(editorArea.Child1 != null) {
				editorArea.Child1.Destroy();
			}
			if(editorArea.Child2 != null) {
				editorArea.Child2.Destroy();
			}
				Sample selectedSample = getSelectedSampleObj();

			if(selectedSample != null) {
				// Editors are chosen by exact sampleType text, so a sample of any other type
				// leaves the editor area empty.
				if(selectedSample.sampleType.Equals("PAHDSRO")) {
					EnvelopeSampleEditor sampleEditor = new EnvelopeSampleEditor(editorArea, selectedSample);
					sampleEditor.drawControls();
				}
				if(selectedSample.sampleType.Equals("PCM (libsndfile)")) {
					PCMSampleEditor sampleEditor = new PCMSampleEditor(editorArea, selectedSample);
					sampleEditor.drawControls();
				}
				if(selectedSample.sampleType.Equals("Waveform")) {
					WaveformSampleEditor sampleEditor = new WaveformSampleEditor(editorArea, selectedSample);
					sampleEditor.drawControls();
				}
			} else {
				editorArea.Add1(new Label("Click on a sample to edit it"));
				editorArea.Add2(new Label("Click on a sample to edit it"));
			}
			editorArea.ShowAll();
		}

		public void initialise() {
			refresh();
		}

		public void refresh() {
			// The cursor path is saved before Clear, which removes every row.
			TreePath selected = getSelectedSample();

			sampleList.Clear();
			
			// Rows are appended in slot order, so a row's path index equals its slot number.
			for(int i = 0; i < 1000; i++) {
					Sample sm = App.samples.getSample(i);
				if(sm != null) {
					sampleList.AppendValues(i, sm.ToString(), sm);
				} else {
					sampleList.AppendValues(i, " - - -");
				}
			}

			if(selected != null) {
				// SetCursor raises CursorChanged, so restoring the selection also rebuilds the
				// editor. With nothing previously selected, the first row is chosen.
				sampleListWidget.SetCursor(selected, null, false);
			} else {
				sampleListWidget.SetCursor(Gtk.TreePath.NewFirst(), null, false);
			}
		}

		private TreePath getSelectedSample() {
			TreePath path = null;
			TreeViewColumn tvc = null;
			
			sampleListWidget.GetCursor(out path, out tvc);
			return path;
		}

		private Sample getSelectedSampleObj() {
			Sample result = null;
			TreeIter iter;
			TreePath tp = getSelectedSample();
			
			// GetIter fails when there is no cursor, which gives null here and -1 from
			// getSelectedSampleIndex.
			if(sampleList.GetIter(out iter, tp)) {
				result = (Sample)sampleList.GetValue(iter, 2);
			}
			return result;
		}

		private int getSelectedSampleIndex() {
			int result = -1;
			TreeIter iter;
			TreePath tp = getSelectedSample();

			if(sampleList.GetIter(out iter, tp)) {
				result = (int)sampleList.GetValue(iter, 0);
			}
			return result;
		}

		private void treeView_NodeMouseDoubleClick() {
		}

		private void playButton_Click(object sender, EventArgs e) {
		}

        private void load_Clicked(object sender, System.EventArgs e)
        {
            Gtk.TreePath selected = getSelectedSample();

            if (selected == null)
            {
                App.window.showMessage("You must select the sample slot you want to load a sample into.", "Try Again");
                return;
            }
            int slot = getSelectedSampleIndex();
            // Replacing an occupied slot needs confirmation, while an empty slot is filled without
            // asking.
            if (App.samples.getSample(slot) != null)
            {
                if (!App.window.showQuestion("Are you sure you want to replace the sample in slot " + slot + "?", "Confirmation"))
                {
                    return;
                }
            }
            Gtk.FileChooserDialog fileChooser = new Gtk.FileChooserDialog("Open File...", (GtkWindow)App.window.getWindowHandle(), Gtk.FileChooserAction.Open);

            fileChooser.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
            fileChooser.AddButton(Gtk.Stock.Open, Gtk.ResponseType.Ok);

            fileChooser.DefaultResponse = Gtk.ResponseType.Ok;

            // Run blocks until the dialog returns a response. Cancelling skips loading but still
            // reaches Destroy below.
            int response = fileChooser.Run();

            if (response == (int)Gtk.ResponseType.Ok)
            {
                // loadSample returns false when no sample type accepts the file, and the list is
                // refreshed either way.
                if (!App.samples.loadSample(slot, fileChooser.Filename))
                {
                    App.window.showMessage("Unable to load sample - no sample type could understand the file.", "Sample Load Failed");
                }
                else
                {
                    App.shortcuts.setCompositionChanged(true);
                }
                this.initialise();
            }

            fileChooser.Destroy();
        }

        private void new_Clicked(object sender, System.EventArgs e)
        {
            int slot = getSelectedSampleIndex();

            if (slot < 0)
            {
                App.window.showMessage("First you must select the slot you want to create a new sample for.", "Try again");
                return;
            }
            if (App.samples.getSample(slot) != null)
            {
                if (!App.window.showQuestion("Are you sure you want to replace the sample in slot " + slot + "?", "Confirmation"))
                {
                    return;
                }
            }
            NewSampleDialog newSampleDialog = new NewSampleDialog();
            // ShowDialog is modal, so wasCancelled and sample are set by the time it returns.
            newSampleDialog.ShowDialog();
            if (!newSampleDialog.wasCancelled)
            {
                App.samples.setSample(slot, newSampleDialog.sample);
                App.shortcuts.setCompositionChanged(true);
                this.initialise();
            }
            newSampleDialog.Dispose();
        }

        private void clear_Clicked(object sender, System.EventArgs e)
        {
            // Unlike Load and New, Clear refuses an empty slot.
            if (getSelectedSampleObj() == null)
            {
                App.window.showMessage("You must select the sample you want to clear.", "Try Again");
                return;
            }
            if (!App.window.showQuestion("Are you sure you want to clear the sample in slot " + getSelectedSampleIndex() + "?", "Confirmation"))
            {
                return;
            }
            App.samples.clearSample(this.getSelectedSampleIndex());
            App.shortcuts.setCompositionChanged(true);
            this.initialise();

        }

        

	}
}
