/*
 * A modal GTK dialog over the main window that asks for a machine name and for a type from two
 * fixed choices. Whatever the response, OnResponse copies the entry text and the chosen type into
 * the public fields before the base handling runs. Callers can therefore read machineName and
 * machineType after Run returns.
 */
using System;
using Gtk;

namespace Wavelet_Tracker
{
	/// <summary>
	/// Asks the name and the template type of a new machine. Run() answers -5 (Ok) for OK.
	/// </summary>
	public class NewMachineDialog : Dialog
	{
		public string machineName = "";
		public string machineType = "Event Based";

		private Gtk.Entry nameEntry;
		private ComboBox typeSelect;

		public NewMachineDialog() : base("New Machine", (Gtk.Window)App.window.getWindowHandle(), DialogFlags.Modal | DialogFlags.NoSeparator)
		{
			WidthRequest = 300;

			VBox.PackStart(new Label("Machine name:"), false, true, 0);
			nameEntry = new Gtk.Entry();
			// Pressing Enter in the name field triggers the default response, Ok.
			nameEntry.ActivatesDefault = true;
			VBox.PackStart(nameEntry, false, true, 0);

			VBox.PackStart(new Label("Machine type:"), false, true, 0);
			typeSelect = new ComboBox(new string[] { "Event Based", "Simple PCM" });
			// Starts on Event Based, which matches the initial value of machineType.
			typeSelect.Active = 0;
			VBox.PackStart(typeSelect, false, true, 0);

			AddButton(Stock.Cancel, ResponseType.Cancel);
			AddButton(Stock.Ok, ResponseType.Ok);
			DefaultResponse = ResponseType.Ok;

			ShowAll();
		}

		protected override void OnResponse(ResponseType response)
		{
			machineName = nameEntry.Text;
			machineType = typeSelect.ActiveText;
			base.OnResponse(response);
		}
	}
}
