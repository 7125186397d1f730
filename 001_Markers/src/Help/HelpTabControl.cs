/*
 * Passes each key press, together with the currently active window, to the shared help manager, so
 * the help key works while this control has focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Markers.Help
{
	public class HelpTabControl : TabControl
	{
		static HelpTabControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpTabControl), new FrameworkPropertyMetadata(typeof(HelpTabControl)));
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = false;
			BuiltInHelpManager.Instance.CheckInput(BuiltInHelpManager.Instance.TryGetActiveWindow(), e);
		}
	}
}
