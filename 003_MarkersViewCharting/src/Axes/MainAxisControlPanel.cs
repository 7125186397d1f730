/*
 * Builds its two zoom buttons in code and turns their clicks into events. Each button's click
 * handler holds its own ResolutionChange. It raises XAxisResolutionChanged with that change and
 * the button's own sender and arguments, then raises ButtonClick with the panel as sender.
 * Listeners of the resolution event therefore see the clicked button, while ButtonClick listeners
 * see this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Markers.View.Charting.Axes
{
    /// <summary>
    /// The two buttons on the main axis that zoom the time axis: "+" shows fewer bars (the
    /// viewport decreases), "-" shows more (the viewport increases). Every click also raises
    /// ButtonClick.
    /// </summary>
    public class MainAxisControlPanel : UserControl
    {
        public enum ResolutionChange
        {
            Increased,
            Decreased
        }

        public delegate void AxisResolutionChangedEventHandler(ResolutionChange resolution, object sender, RoutedEventArgs e);

        public event AxisResolutionChangedEventHandler XAxisResolutionChanged;

        public event EventHandler ButtonClick;

        public MainAxisControlPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(CreateButton("+", ResolutionChange.Decreased));
            panel.Children.Add(CreateButton("-", ResolutionChange.Increased));
            Content = panel;
        }

        private Button CreateButton(string text, ResolutionChange change)
        {
            var button = new Button { Content = text, Width = 18, Height = 18, Padding = new Thickness(0) };
            // The lambda captures change, so each button reports its own direction without looking
            // at the sender.
            button.Click += (sender, e) => OnButtonClick(change, sender, e);
            return button;
        }

        private void OnButtonClick(ResolutionChange change, object sender, RoutedEventArgs e)
        {
            // The resolution event fires first, so ButtonClick handlers run only after every
            // resolution handler has returned.
            if (XAxisResolutionChanged != null)
                XAxisResolutionChanged(change, sender, e);

            if (ButtonClick != null)
                ButtonClick(this, EventArgs.Empty);
        }
    }
}
