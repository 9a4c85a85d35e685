/*
 * Shows a Windows Forms dialog that lists every registered sample type and, on OK, creates a new
 * sample of the chosen type. The caller shows it with ShowDialog and then reads wasCancelled and
 * sample. sample stays null unless OK was pressed with an entry selected.
 */
using System;
using System.Drawing;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
 
namespace Wavelet_Tracker
{
	public class NewSampleDialog : System.Windows.Forms.Form
	{
		public Sample sample;
		public bool wasCancelled;

		private System.Windows.Forms.Label sampleTypeLabel;
		private System.Windows.Forms.ComboBox sampleTypeSelect;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button OKButton;

		private System.ComponentModel.Container components = null;

		public NewSampleDialog()
		{
			InitializeComponent();

			sample = null;

			// Defaults to cancelled, so closing the window any way other than OK counts as a
			// cancel.
			wasCancelled = true;
			
			sampleTypeSelect.Items.Clear();

			foreach(Sample smp in SampleHandler.sampleTypes){
                SampleTypeOption sto = new SampleTypeOption();
				sto.type = smp;
				sampleTypeSelect.Items.Add(sto);
			}
			// Preselects the first type, which needs at least one registered type, since index 0
			// is out of range on an empty list.
			sampleTypeSelect.SelectedIndex = 0;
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
			this.sampleTypeLabel = new System.Windows.Forms.Label();
			this.sampleTypeSelect = new System.Windows.Forms.ComboBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// sampleTypeLabel
			// 
			this.sampleTypeLabel.Location = new System.Drawing.Point(8, 12);
			this.sampleTypeLabel.Name = "sampleTypeLabel";
			this.sampleTypeLabel.Size = new System.Drawing.Size(100, 20);
			this.sampleTypeLabel.TabIndex = 0;
			this.sampleTypeLabel.Text = "Sample Type:";
			this.sampleTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// sampleTypeSelect
			// 
			this.sampleTypeSelect.Location = new System.Drawing.Point(124, 12);
			this.sampleTypeSelect.Name = "sampleTypeSelect";
			this.sampleTypeSelect.Size = new System.Drawing.Size(160, 21);
			this.sampleTypeSelect.TabIndex = 1;
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(209, 47);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.Location = new System.Drawing.Point(124, 47);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 2;
			this.OKButton.Text = "OK";
			this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
			// 
			// NewSampleDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 82);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.sampleTypeSelect,
																		  this.sampleTypeLabel,
																		  this.OKButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewSampleDialog";
			this.Text = "Choose Sample Type";
			this.ResumeLayout(false);

		}
		#endregion

		private void OKButton_Click(object sender, System.EventArgs e) {
			if(sampleTypeSelect.SelectedItem != null) {
				wasCancelled = false;

                // The list holds prototype samples, so a new instance is made and initialised with
                // newSample(null) instead of handing out the prototype.
                sample = ((SampleTypeOption)sampleTypeSelect.SelectedItem).type.newInstance();
				sample.newSample(null);

				
				

			}
			this.Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}

    /// <summary>
    /// Wraps a prototype sample so the combo box shows its sampleDesc text.
    /// </summary>
    internal class SampleTypeOption
    {
        public Sample type;

        public override string ToString() {
            return type.sampleDesc;
        }
    }
}
