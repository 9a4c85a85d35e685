namespace Wavelet_Tracker
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class ArrangementPropertiesDialog : System.Windows.Forms.Form
	{
		public string arrangementName;
		public int arrangementLength;
		public int arrangementBarSig;
		public int arrangementSectionSig;
		public int arrangementAccent;
		public bool wasCancelled;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox nameEdit;
		private System.Windows.Forms.TextBox lengthEdit;
		private System.Windows.Forms.Label lengthLabel;
		private System.Windows.Forms.TextBox barSigEdit;
		private System.Windows.Forms.Label barSigLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button OKButton;
		private System.Windows.Forms.Label accentLabel;
		private System.Windows.Forms.Label sectionSigLabel;
		private System.Windows.Forms.TextBox accentEdit;
		private System.Windows.Forms.TextBox sectionSigEdit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ArrangementPropertiesDialog(string name, int length, int barSig, int accent, int sectionSig)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			arrangementName = name;
			arrangementLength = length;
			arrangementBarSig = barSig;
			arrangementAccent = accent;
			arrangementSectionSig = sectionSig;
			wasCancelled = true;

			nameEdit.Text = name;
			lengthEdit.Text = "" + arrangementLength;
			barSigEdit.Text = "" + arrangementBarSig;
			accentEdit.Text = "" + arrangementAccent;
			sectionSigEdit.Text = "" + arrangementSectionSig;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameEdit = new System.Windows.Forms.TextBox();
			this.lengthEdit = new System.Windows.Forms.TextBox();
			this.lengthLabel = new System.Windows.Forms.Label();
			this.barSigEdit = new System.Windows.Forms.TextBox();
			this.barSigLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.accentLabel = new System.Windows.Forms.Label();
			this.sectionSigLabel = new System.Windows.Forms.Label();
			this.accentEdit = new System.Windows.Forms.TextBox();
			this.sectionSigEdit = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(8, 12);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(100, 20);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "Composition Name:";
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// nameEdit
			// 
			this.nameEdit.Location = new System.Drawing.Point(124, 12);
			this.nameEdit.Name = "nameEdit";
			this.nameEdit.Size = new System.Drawing.Size(160, 20);
			this.nameEdit.TabIndex = 1;
			this.nameEdit.Text = "textBox1";
			// 
			// lengthEdit
			// 
			this.lengthEdit.Location = new System.Drawing.Point(124, 38);
			this.lengthEdit.Name = "lengthEdit";
			this.lengthEdit.Size = new System.Drawing.Size(160, 20);
			this.lengthEdit.TabIndex = 2;
			this.lengthEdit.Text = "textBox1";
			// 
			// lengthLabel
			// 
			this.lengthLabel.Location = new System.Drawing.Point(8, 38);
			this.lengthLabel.Name = "lengthLabel";
			this.lengthLabel.Size = new System.Drawing.Size(100, 20);
			this.lengthLabel.TabIndex = 0;
			this.lengthLabel.Text = "Arrangement Length:";
			this.lengthLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// barSigEdit
			// 
			this.barSigEdit.Location = new System.Drawing.Point(124, 64);
			this.barSigEdit.Name = "barSigEdit";
			this.barSigEdit.Size = new System.Drawing.Size(160, 20);
			this.barSigEdit.TabIndex = 3;
			this.barSigEdit.Text = "textBox1";
			// 
			// barSigLabel
			// 
			this.barSigLabel.Location = new System.Drawing.Point(8, 64);
			this.barSigLabel.Name = "barSigLabel";
			this.barSigLabel.Size = new System.Drawing.Size(100, 20);
			this.barSigLabel.TabIndex = 0;
			this.barSigLabel.Text = "Bar Signature:";
			this.barSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(209, 142);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(124, 142);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 6;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// accentLabel
			// 
			this.accentLabel.Location = new System.Drawing.Point(8, 116);
			this.accentLabel.Name = "accentLabel";
			this.accentLabel.Size = new System.Drawing.Size(100, 20);
			this.accentLabel.TabIndex = 0;
			this.accentLabel.Text = "Bar Accent:";
			this.accentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// sectionSigLabel
			// 
			this.sectionSigLabel.Location = new System.Drawing.Point(8, 90);
			this.sectionSigLabel.Name = "sectionSigLabel";
			this.sectionSigLabel.Size = new System.Drawing.Size(100, 20);
			this.sectionSigLabel.TabIndex = 0;
			this.sectionSigLabel.Text = "Section Signature:";
			this.sectionSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// accentEdit
			// 
			this.accentEdit.Location = new System.Drawing.Point(124, 116);
			this.accentEdit.Name = "accentEdit";
			this.accentEdit.Size = new System.Drawing.Size(160, 20);
			this.accentEdit.TabIndex = 5;
			this.accentEdit.Text = "textBox1";
			// 
			// sectionSigEdit
			// 
			this.sectionSigEdit.Location = new System.Drawing.Point(124, 90);
			this.sectionSigEdit.Name = "sectionSigEdit";
			this.sectionSigEdit.Size = new System.Drawing.Size(160, 20);
			this.sectionSigEdit.TabIndex = 4;
			this.sectionSigEdit.Text = "textBox1";
			// 
			// ArrangementPropertiesDialog
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(292, 171);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.nameEdit);
			this.Controls.Add(this.sectionSigEdit);
			this.Controls.Add(this.lengthEdit);
			this.Controls.Add(this.accentEdit);
			this.Controls.Add(this.barSigEdit);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.sectionSigLabel);
			this.Controls.Add(this.accentLabel);
			this.Controls.Add(this.lengthLabel);
			this.Controls.Add(this.barSigLabel);
			this.Controls.Add(this.OKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArrangementPropertiesDialog";
			this.Text = "Composition Properties";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void OKButton_Click(object sender, System.EventArgs e)
		{
			wasCancelled = false;
			arrangementName = nameEdit.Text;
			arrangementLength = Int32.Parse(lengthEdit.Text);
			arrangementBarSig = Int32.Parse(barSigEdit.Text);
			arrangementSectionSig = Int32.Parse(sectionSigEdit.Text);
			arrangementAccent = Int32.Parse(accentEdit.Text);
			Close();
			return;
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			Close();
			return;
		}
	}
}
