using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Markers.View.Charting.UserControls.Controls
{
    /// <summary>
    /// Date and time field of the strategy's trading windows. It shows Value as "yyyy.MM.dd HH:mm";
    /// text typed in that form becomes the new Value when Enter is pressed or the field loses
    /// focus, other text is replaced by the current Value. Each new non-null Value raises
    /// ValueChanged with the old and the new value.
    /// </summary>
    public class TradingTimePicker : TextBox
    {
        public const string Format = "yyyy.MM.dd HH:mm";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(TradingTimePicker), new FrameworkPropertyMetadata(null, OnValuePropertyChanged));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(TradingTimePicker));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TradingTimePicker)source;
            picker.ShowValue();
            if (e.NewValue != null)
            {
                picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
            }
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(Format, CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// SetCurrentValue keeps a binding on Value in place.
        /// </summary>
        private void Commit()
        {
            DateTime value;
            if (DateTime.TryParseExact(Text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                SetCurrentValue(ValueProperty, value);
            }
            ShowValue();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                Commit();
            }
        }
    }
}
