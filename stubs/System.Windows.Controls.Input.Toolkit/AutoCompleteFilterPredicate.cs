// Stands in for AutoCompleteFilterPredicate<T> of the WPF Toolkit's System.Windows.Controls.Input.Toolkit.
namespace System.Windows.Controls
{
    /// <summary>
    /// Decides whether an item is listed in the drop-down for the given search text.
    /// </summary>
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);
}
