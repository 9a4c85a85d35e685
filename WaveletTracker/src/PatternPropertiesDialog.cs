/*
 * WinForms dialog for editing a pattern's name, length, time signature, bar signature and accent.
 * The constructor copies the given values into public fields and text boxes, and once the dialog
 * closes the caller reads those fields and wasCancelled. OK is the only path that writes new
 * values and clears wasCancelled; Cancel, Escape or closing the window keeps the starting values
 * with wasCancelled true.
 */
namespace Wavelet_Tracker
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class PatternPropertiesDialog : System.Windows.Forms.Form
	{
		public string patternName;
		public int patternLength;
		public int patternTimeSig;
		public int patternBarSig;
		public int patternAccent;
		/// <summary>
		/// Starts true and only becomes false after OK has parsed every numeric field.
		/// </summary>
		public bool wasCancelled;
		protected System.Windows.Forms.Label patternNameLabel;
		private System.Windows.Forms.TextBox patternNameEdit;
		private System.Windows.Forms.TextBox patternLengthEdit;
		protected System.Windows.Forms.Label patternLengthLabel;
		private System.Windows.Forms.TextBox timeSigEdit;
		protected System.Windows.Forms.Label timeSigLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button OKButton;
		protected System.Windows.Forms.Label accentLabel;
		protected System.Windows.Forms.Label barSigLabel;
		private System.Windows.Forms.TextBox accentEdit;
		private System.Windows.Forms.TextBox barSigEdit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PatternPropertiesDialog(string name, int rows, int timesig, int barsig, int accent)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			patternName = name;
			patternLength = rows;
			patternTimeSig = timesig;
			patternAccent = accent;
			patternBarSig = barsig;
			wasCancelled = true;

			patternNameEdit.Text = name;
			// Numbers are shown as decimal text, and OKButton_Click parses them back with
			// Int32.TryParse.
			patternLengthEdit.Text = "" + patternLength;
			timeSigEdit.Text = "" + patternTimeSig;
			accentEdit.Text = "" + patternAccent;
			barSigEdit.Text = "" + patternBarSig;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components stays null unless designer components were added; it is released only
			// when disposing is true.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.patternNameLabel = new System.Windows.Forms.Label();
			this.patternNameEdit = new System.Windows.Forms.TextBox();
			this.patternLengthEdit = new System.Windows.Forms.TextBox();
			this.patternLengthLabel = new System.Windows.Forms.Label();
			this.timeSigEdit = new System.Windows.Forms.TextBox();
			this.timeSigLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.accentLabel = new System.Windows.Forms.Label();
			this.barSigLabel = new System.Windows.Forms.Label();
			this.accentEdit = new System.Windows.Forms.TextBox();
			this.barSigEdit = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// patternNameLabel
			// 
			this.patternNameLabel.Location = new System.Drawing.Point(8, 12);
			this.patternNameLabel.Name = "patternNameLabel";
			this.patternNameLabel.Size = new System.Drawing.Size(100, 20);
			this.patternNameLabel.TabIndex = 0;
			this.patternNameLabel.Text = "Pattern Name:";
			this.patternNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// patternNameEdit
			// 
			this.patternNameEdit.Location = new System.Drawing.Point(124, 12);
			this.patternNameEdit.Name = "patternNameEdit";
			this.patternNameEdit.Size = new System.Drawing.Size(160, 20);
			this.patternNameEdit.TabIndex = 1;
			this.patternNameEdit.Text = "textBox1";
			// 
			// patternLengthEdit
			// 
			this.patternLengthEdit.Location = new System.Drawing.Point(124, 38);
			this.patternLengthEdit.Name = "patternLengthEdit";
			this.patternLengthEdit.Size = new System.Drawing.Size(160, 20);
			this.patternLengthEdit.TabIndex = 1;
			this.patternLengthEdit.Text = "textBox1";
			// 
			// patternLengthLabel
			// 
			this.patternLengthLabel.Location = new System.Drawing.Point(8, 38);
			this.patternLengthLabel.Name = "patternLengthLabel";
			this.patternLengthLabel.Size = new System.Drawing.Size(100, 20);
			this.patternLengthLabel.TabIndex = 0;
			this.patternLengthLabel.Text = "Pattern Length:";
			this.patternLengthLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// timeSigEdit
			// 
			this.timeSigEdit.Location = new System.Drawing.Point(124, 64);
			this.timeSigEdit.Name = "timeSigEdit";
			this.timeSigEdit.Size = new System.Drawing.Size(160, 20);
			this.timeSigEdit.TabIndex = 1;
			this.timeSigEdit.Text = "textBox1";
			// 
			// timeSigLabel
			// 
			this.timeSigLabel.Location = new System.Drawing.Point(8, 64);
			this.timeSigLabel.Name = "timeSigLabel";
			this.timeSigLabel.Size = new System.Drawing.Size(100, 20);
			this.timeSigLabel.TabIndex = 0;
			this.timeSigLabel.Text = "Time Signature:";
			this.timeSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(209, 142);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(124, 142);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 2;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// accentLabel
			// 
			this.accentLabel.Location = new System.Drawing.Point(8, 116);
			this.accentLabel.Name = "accentLabel";
			this.accentLabel.Size = new System.Drawing.Size(100, 20);
			this.accentLabel.TabIndex = 0;
			this.accentLabel.Text = "Pattern Accent:";
			this.accentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// barSigLabel
			// 
			this.barSigLabel.Location = new System.Drawing.Point(8, 90);
			this.barSigLabel.Name = "barSigLabel";
			this.barSigLabel.Size = new System.Drawing.Size(100, 20);
			this.barSigLabel.TabIndex = 0;
			this.barSigLabel.Text = "Pattern Bar Sig:";
			this.barSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// accentEdit
			// 
			this.accentEdit.Location = new System.Drawing.Point(124, 116);
			this.accentEdit.Name = "accentEdit";
			this.accentEdit.Size = new System.Drawing.Size(160, 20);
			this.accentEdit.TabIndex = 1;
			this.accentEdit.Text = "textBox1";
			// 
			// barSigEdit
			// 
			this.barSigEdit.Location = new System.Drawing.Point(124, 90);
			this.barSigEdit.Name = "barSigEdit";
			this.barSigEdit.Size = new System.Drawing.Size(160, 20);
			this.barSigEdit.TabIndex = 1;
			this.barSigEdit.Text = "textBox1";
			// 
			// PatternPropertiesDialog
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(292, 171);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.patternNameEdit);
			this.Controls.Add(this.barSigEdit);
			this.Controls.Add(this.patternLengthEdit);
			this.Controls.Add(this.accentEdit);
			this.Controls.Add(this.timeSigEdit);
			this.Controls.Add(this.patternNameLabel);
			this.Controls.Add(this.barSigLabel);
			this.Controls.Add(this.accentLabel);
			this.Controls.Add(this.patternLengthLabel);
			this.Controls.Add(this.timeSigLabel);
			this.Controls.Add(this.OKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PatternPropertiesDialog";
			this.Text = "Pattern Properties";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			// Any whole number passes, including zero or negative values, and the name is taken as
			// typed, even when empty.
			int length, timeSig, barSig, accent;
			// a field that is not a whole number keeps the dialog open and the values as they were
			if(!Int32.TryParse(patternLengthEdit.Text, out length) || !Int32.TryParse(timeSigEdit.Text, out timeSig)
				|| !Int32.TryParse(barSigEdit.Text, out barSig) || !Int32.TryParse(accentEdit.Text, out accent))
				return;
			patternName = patternNameEdit.Text;
			patternLength = length;
			patternTimeSig = timeSig;
			patternBarSig = barSig;
			patternAccent = accent;
			wasCancelled = false;
			Close();
			return;
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// No field is touched, so wasCancelled keeps the true set in the constructor.
			Close();
			return;
		}
	}
}
