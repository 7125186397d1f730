// Stands in for AutoCompleteFilterMode of the WPF Toolkit's System.Windows.Controls.Input.Toolkit.
namespace System.Windows.Controls
{
    /// <summary>
    /// How AutoCompleteBox filters its items: not at all, by the start of the item text, or by ItemFilter.
    /// </summary>
    public enum AutoCompleteFilterMode
    {
        None,
        StartsWith,
        Custom
    }
}
