/*
 * Builds one form row for each preference of the composition, machines, audio and window
 * subsystems, skipping any subsystem that has none. Each row's subsystem, preference and editing
 * control are kept in rows. OK walks rows in the same order. A combo box gives the selected
 * option's value; a text box is converted to the preference's current type only if its text
 * differs from the text it started with. Values that differ from the current ones go through
 * setPreference. The composition preferences are then reloaded, and the form closes unless some
 * text failed to convert.
 */
namespace Wavelet_Tracker
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Windows.Forms;

	/// <summary>
	/// Edits the preferences of every subsystem: a list of options where the preference has them, a text box where not.
	/// OK stores the changed ones (read back at the next start) and refreshes the composition's autosave settings.
	/// </summary>
	public class ConfigDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each entry is an object[3] in this order; OKButton_Click casts by position.
		/// </summary>
		private ArrayList rows = new ArrayList();	// {Subsystem, SystemPreference, Control}
		private System.Windows.Forms.Panel prefPanel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button OKButton;

		public ConfigDialog()
		{
			InitializeComponent();

			// Running top edge of the next control: 24 pixels after a header, 26 after a
			// preference and 8 between subsystems.
			int y = 8;
			foreach (Subsystem s in new Subsystem[] { App.composition, App.machines, App.audio, App.window }) {
				if (s.systemPrefs.Count == 0) continue;
				Label header = new Label();
				header.Text = s.subsystemName;
				header.Font = new System.Drawing.Font(header.Font, System.Drawing.FontStyle.Bold);
				header.Location = new System.Drawing.Point(8, y);
				header.Size = new System.Drawing.Size(380, 20);
				prefPanel.Controls.Add(header);
				y += 24;

				foreach (SystemPreference pref in s.systemPrefs) {
					Label label = new Label();
					label.Text = pref.prefName + ":";
					label.Location = new System.Drawing.Point(16, y);
					label.Size = new System.Drawing.Size(160, 20);
					label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
					prefPanel.Controls.Add(label);

					Control edit;
					if (pref.prefOptions != null && pref.prefOptions.Length > 0) {
						ComboBox combo = new ComboBox();
						combo.DropDownStyle = ComboBoxStyle.DropDownList;
						combo.Items.AddRange(pref.prefOptions);
						// Selects the option whose value equals the current one. If none matches,
						// no item is selected and OK leaves that preference unchanged.
						for (int i = 0; i < pref.prefOptions.Length; i++) {
							if (pref.prefOptions[i].optionVal.Equals(pref.prefValue)) combo.SelectedIndex = i;
						}
						edit = combo;
					} else {
						edit = new TextBox();
						edit.Text = Convert.ToString(pref.prefValue, CultureInfo.InvariantCulture);
						// The starting text is kept in Tag so OK can tell an edited box from one
						// left alone; an untouched box is never converted.
						edit.Tag = edit.Text;
					}
					edit.Location = new System.Drawing.Point(184, y);
					edit.Size = new System.Drawing.Size(200, 20);
					prefPanel.Controls.Add(edit);
					rows.Add(new object[] { s, pref, edit });
					y += 26;
				}
				y += 8;
			}
		}

		private void InitializeComponent()
		{
			this.prefPanel = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// prefPanel
			// 
			this.prefPanel.AutoScroll = true;
			this.prefPanel.Location = new System.Drawing.Point(0, 0);
			this.prefPanel.Name = "prefPanel";
			this.prefPanel.Size = new System.Drawing.Size(412, 480);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(309, 488);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "Cancel";
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(224, 488);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// ConfigDialog
			// 
			this.AcceptButton = this.OKButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(412, 520);
			this.Controls.Add(this.prefPanel);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigDialog";
			this.Text = "Configuration";
			this.ResumeLayout(false);
		}

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			bool invalid = false;
			foreach (object[] row in rows) {
				Subsystem s = (Subsystem)row[0];
				SystemPreference pref = (SystemPreference)row[1];
				Control edit = (Control)row[2];
				object val = null;
				if (edit is ComboBox) {
					if (((ComboBox)edit).SelectedItem != null) val = ((PreferenceOption)((ComboBox)edit).SelectedItem).optionVal;
				} else if (!edit.Text.Equals(edit.Tag)) {
					// text the preference's type cannot take is not stored, and the dialog stays open to show it
					try { val = Convert.ChangeType(edit.Text, pref.prefValue.GetType(), CultureInfo.InvariantCulture); }
					catch (FormatException) { invalid = true; } catch (OverflowException) { invalid = true; }
				}
				// Only changed values are stored; setPreference both updates the preference and
				// writes it to the config.
				if (val != null && !val.Equals(pref.prefValue)) s.setPreference(pref.prefName, val);
			}
			// Runs even when some text was rejected, so the composition picks up the values that
			// did convert.
			App.shortcuts.reloadCompositionPrefs();
			if (!invalid) Close();
		}
	}
}
