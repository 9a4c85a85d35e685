/*
 * Shows the tip chosen by dykNum, wrapping around the lines of tips.txt, followed by the special
 * note and the server reply when they are not empty. However the form closes, tipShown then
 * advances the stored tip number, stores the check box and stores the special note as DYK Special.
 */
namespace Wavelet_Tracker
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// The "Did you know...?" form shown at start: a tip from system/tips.txt (one a line), the one-time release note
	/// and any reply of the phone-home server.
	/// </summary>
	public class DYKForm : System.Windows.Forms.Form
	{
		private int dykNum;
		private string dykSpecial;
		private System.Windows.Forms.TextBox dykText;
		private System.Windows.Forms.CheckBox showTipsCheck;
		private System.Windows.Forms.Button OKButton;

		public DYKForm(int dykNum, string dykSpecial, string phoneHomeReply)
		{
			InitializeComponent();

			this.dykNum = dykNum;
			this.dykSpecial = dykSpecial;
			showTipsCheck.Checked = (bool)App.window.getPreference("Show 'Do You Know' Tips");

			string[] tips = loadTips();
			// The modulo keeps a stored number in range: with 10 tips, number 12 shows tip 2.
			string text = "Did you know...?\r\n\r\n" + tips[dykNum % tips.Length];
			if (dykSpecial.Length > 0) text += "\r\n\r\n" + dykSpecial;
			if (phoneHomeReply.Length > 0) text += "\r\n\r\nMessage from the VioLet Composer server:\r\n" + phoneHomeReply;
			dykText.Text = text;
			// Clears the selection and puts the caret at the start of the text.
			dykText.Select(0, 0);
		}

		public static string[] loadTips()
		{
			return File.ReadAllLines(App.getSystemDirectory() + "tips.txt");
		}

		/// <summary>
		/// Moves on to the next tip, stores whether tips show at start and the release note just shown, so it shows once.
		/// </summary>
		public static void tipShown(int dykNum, string dykSpecial, bool showTips)
		{
			// Wraps after the last tip: with 10 tips, number 9 stores 0. The file is read again to
			// get the count.
			App.window.setPreference("DYK Number", (dykNum + 1) % loadTips().Length);
			App.window.setPreference("Show 'Do You Know' Tips", showTips);
			if (dykSpecial.Length > 0) App.window.setPreference("DYK Special", dykSpecial);
		}

		private void InitializeComponent()
		{
			this.dykText = new System.Windows.Forms.TextBox();
			this.showTipsCheck = new System.Windows.Forms.CheckBox();
			this.OKButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// dykText
			// 
			this.dykText.Location = new System.Drawing.Point(8, 8);
			this.dykText.Multiline = true;
			this.dykText.Name = "dykText";
			this.dykText.ReadOnly = true;
			this.dykText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.dykText.Size = new System.Drawing.Size(464, 360);
			this.dykText.TabIndex = 2;
			// 
			// showTipsCheck
			// 
			this.showTipsCheck.Location = new System.Drawing.Point(8, 378);
			this.showTipsCheck.Name = "showTipsCheck";
			this.showTipsCheck.Size = new System.Drawing.Size(300, 20);
			this.showTipsCheck.TabIndex = 1;
			this.showTipsCheck.Text = "Show tips at start";
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(397, 376);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 0;
			this.OKButton.Text = "OK";
			// 
			// DYKForm
			// 
			this.AcceptButton = this.OKButton;
			this.CancelButton = this.OKButton;
			this.ClientSize = new System.Drawing.Size(480, 408);
			this.Controls.Add(this.dykText);
			this.Controls.Add(this.showTipsCheck);
			this.Controls.Add(this.OKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DYKForm";
			this.Text = "Did you know...?";
			this.ResumeLayout(false);
		}

		protected override void OnClosed(EventArgs e)
		{
			// OnClosed runs however the form closes, so the tip advances and the check box is
			// saved even when the form is dismissed with Escape.
			tipShown(dykNum, dykSpecial, showTipsCheck.Checked);
			base.OnClosed(e);
		}
	}
}
