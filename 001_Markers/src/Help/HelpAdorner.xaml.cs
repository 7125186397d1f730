using System.Windows.Controls.Primitives;

namespace Markers.Help
{
	/// <summary>
	/// Stellt Adorner bereit, die bei F1 auf Fenstern angezeigt, wenn AutomationProperties.HelpText(XY) gesetzt ist.
	/// Wird ein solcher angeklickt, ist ein entsprechendes erklärendes Bild/Text sichtbar.
	/// </summary>
	public partial class HelpAdorner : Popup
	{
		/// <summary>
		/// Marker popup for one control. Tag holds that control's help text.
		/// </summary>
		public HelpAdorner()
		{
			this.InitializeComponent();
		}
	}
}
