namespace Wavelet_Tracker
{
	/// <summary>
	/// The composition's properties: its name and the arrangement's length, bar signature, section signature
	/// and bar accent, edited in the rows of the pattern properties form.
	/// </summary>
	public class ArrangementPropertiesDialog : PatternPropertiesDialog
	{
		/// <summary>
		/// The base's fields are reused with arrangement meanings: patternTimeSig holds the bar
		/// signature and patternBarSig holds the section signature.
		/// </summary>
		public string arrangementName { get { return patternName; } }
		public int arrangementLength { get { return patternLength; } }
		public int arrangementBarSig { get { return patternTimeSig; } }
		public int arrangementSectionSig { get { return patternBarSig; } }
		public int arrangementAccent { get { return patternAccent; } }

		public ArrangementPropertiesDialog(string name, int length, int barSig, int accent, int sectionSig)
			: base(name, length, barSig, sectionSig, accent)
		{
			Text = "Composition Properties";
			patternNameLabel.Text = "Composition Name:";
			patternLengthLabel.Text = "Arrangement Length:";
			timeSigLabel.Text = "Bar Signature:";
			barSigLabel.Text = "Section Signature:";
			accentLabel.Text = "Bar Accent:";
		}
	}
}
