/*
 * Pairs a column header text with its visibility flag.
 */
namespace Markers.ViewModel
{
	public class SummaryColumn
	{
		public string Header { get; set; }

		public bool IsVisible { get; set; }

		public SummaryColumn(string header, bool isVisible)
		{
			Header = header;
			IsVisible = isVisible;
		}
	}
}
