using System.Windows;

namespace Markers.View
{
    /// <summary>
    /// This class defines attached property to enable data binding for <see cref="Window.DialogResult"/> property.
    /// </summary>
    public static class DialogResultAssistant
    {
        /// <summary>
        /// Identifies the DialogResult attachable property.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogResultAssistant), new UIPropertyMetadata(DialogResultChanged));

        /// <summary>
        /// Called when dependency property DialogResult changed.
        /// </summary>
        /// <remarks>
        /// Event handler keeps source and target synchronized.
        /// </remarks>
        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attached to anything other than a Window, the property is ignored.
            var window = d as Window;
            if (window == null) return;

            // Setting Window.DialogResult closes a window shown with ShowDialog, so binding a
            // value here ends the dialog.
            var dialogResult = e.NewValue as bool?;
            window.DialogResult = dialogResult;
        }

        /// <summary>
        /// Sets the value of the DialogResult attachable property for a given target.
        /// </summary>
        public static void SetDialogResult(DependencyObject target, bool? value)
        {
            // Only a setter is provided, so the property is meant to be set or bound from XAML
            // rather than read.
            target.SetValue(DialogResultProperty, value);
        }
    }
}
