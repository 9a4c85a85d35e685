/*
 * Shows help.txt from the system directory in a read-only, unwrapped, monospace text box, with a
 * Close button docked below it.
 */
namespace Wavelet_Tracker
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Shows the program's help text (system/help.txt): the screens and their keys.
	/// </summary>
	public class HelpForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox helpText;
		private System.Windows.Forms.Button closeButton;

		public HelpForm(bool modal)
		{
			InitializeComponent();

			helpText.Text = File.ReadAllText(App.getSystemDirectory() + "help.txt");
			// Clears the selection and puts the caret at the top of the text.
			helpText.Select(0, 0);
		}

		private void InitializeComponent()
		{
			this.helpText = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// helpText
			// 
			this.helpText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpText.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9);
			this.helpText.Multiline = true;
			this.helpText.Name = "helpText";
			this.helpText.ReadOnly = true;
			this.helpText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.helpText.WordWrap = false;
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.closeButton.Name = "closeButton";
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// HelpForm
			// 
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(760, 560);
			this.Controls.Add(this.helpText);
			this.Controls.Add(this.closeButton);
			this.Name = "HelpForm";
			this.Text = "VioLet Composer Help";
			this.ResumeLayout(false);
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
