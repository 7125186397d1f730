// Stands in for SplitButton of WPFToolkit.Extended (Xceed.Wpf.Toolkit): a button showing Content that
// raises Click, beside an arrow that opens (IsOpen) a drop-down showing DropDownContent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class SplitButton : ContentControl
    {
        /// <summary>The Click of the button part; it bubbles to handlers attached here with this SplitButton as sender.</summary>
        public static readonly RoutedEvent ClickEvent = ButtonBase.ClickEvent.AddOwner(typeof(SplitButton));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(SplitButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(SplitButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The arrow only opens the drop-down: its Click must not reach the Click handlers of the SplitButton.
            ToggleButton toggle = GetTemplateChild("PART_ToggleButton") as ToggleButton;
            if (toggle != null)
            {
                toggle.Click += (sender, e) => e.Handled = true;
            }
        }
    }
}
