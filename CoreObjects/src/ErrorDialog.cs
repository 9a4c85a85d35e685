using System.Windows.Forms;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Shows a long error text and waits for OK: a WinForms form, so it works before Gtk starts and after its loop died.
	/// </summary>
	public static class ErrorDialog
	{
		public static void Show(string text) {
			// Written to stderr before the form is built, so the text is kept even if the form
			// cannot be shown.
			System.Console.Error.WriteLine(text);

			Form form = new Form();
			form.Text = "VioLet Composer - Error";
			form.Width = 600;
			form.Height = 400;

			TextBox box = new TextBox();
			box.Multiline = true;
			box.ReadOnly = true;
			box.ScrollBars = ScrollBars.Both;
			box.Dock = DockStyle.Fill;
			box.TabStop = false;
			box.Text = text;

			Button ok = new Button();
			ok.Text = "OK";
			ok.Dock = DockStyle.Bottom;
			ok.DialogResult = DialogResult.OK;

			form.Controls.Add(box);
			form.Controls.Add(ok);
			form.AcceptButton = ok;
			// Blocks until OK or Enter closes it. A form shown modally is not disposed on close,
			// hence the explicit Dispose.
			form.ShowDialog();
			form.Dispose();
		}
	}
}
