/*
 * Shows two date pickers for the start and end of a period and reports user actions as events
 * instead of changing the period itself. PeriodStart and PeriodEnd push their values one way into
 * the pickers; nothing here writes a picker's date back into them. A date edit is reported through
 * DateChanged only when isChangePending was set by typing into a picker or opening its calendar,
 * so dates set from code are not echoed. The shift handlers raise PeriodChanged with what to move
 * and which way, leaving any new dates to the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Markers.View.Charting
{
    /// <summary>
    /// Interaction logic for DatePeriodControl.xaml
    /// </summary>
    public partial class DatePeriodControl : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty PeriodStartProperty = DependencyProperty.Register(
            "PeriodStart", 
            typeof(DateTime),
            typeof(DatePeriodControl),
            new UIPropertyMetadata(default(DateTime), OnPeriodStartPropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public DateTime PeriodStart
        {
            get { return (DateTime)GetValue(PeriodStartProperty); }
            set { SetValue(PeriodStartProperty, value); }
        }

        private static void OnPeriodStartPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((source as DatePeriodControl)).OnPeriodStartChanged((DateTime)e.NewValue);
        }

        private void OnPeriodStartChanged(DateTime value)
        {
            // Setting the picker raises SelectedDateChanged, but while isChangePending is false
            // that handler raises nothing, so a value pushed in from the property does not come
            // back as a DateChanged event.
            PickerStart.SelectedDate = value;
        }

        public static readonly DependencyProperty PeriodEndProperty = DependencyProperty.Register(
            "PeriodEnd",
            typeof(DateTime),
            typeof(DatePeriodControl),
            new UIPropertyMetadata(default(DateTime), OnPeriodEndPropertyChanged));

        [System.ComponentModel.Category("Markers Settings")]
        public DateTime PeriodEnd
        {
            get { return (DateTime)GetValue(PeriodEndProperty); }
            set { SetValue(PeriodEndProperty, value); }
        }

        private static void OnPeriodEndPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((source as DatePeriodControl)).OnPeriodEndChanged((DateTime)e.NewValue);
        }

        private void OnPeriodEndChanged(DateTime value)
        {
            PickerEnd.SelectedDate = value;
        }

        #endregion

        #region Fields

        // For realize Unfocused changed PickerStart and PickerEnd 
        protected bool isChangePending;

        #endregion

        #region Events

        public event EventHandler<DatePeriodChangeEventArgs> PeriodChanged;
        public event EventHandler<DateChangeEventArgs> DateChanged;

        #endregion

        #region Public Properties

        public static readonly DependencyProperty ViewportMinProperty = DependencyProperty.Register(
            "ViewportMin",
            typeof(float), 
            typeof(DatePeriodControl), new UIPropertyMetadata());

        public float ViewportMin
        {
            get { return (float)GetValue(ViewportMinProperty); }
            set { SetValue(ViewportMinProperty, value); }
        }

        #endregion

        #region Ctor

        public DatePeriodControl()
        {
            this.InitializeComponent();

            // Both pickers share the same handlers; SelectedDateChanged tells them apart by
            // comparing the sender with PickerStart.
            this.PickerStart.PreviewTextInput += Picker_PreviewTextInput;
            this.PickerStart.SelectedDateChanged += SelectedDateChanged;
            this.PickerStart.CalendarOpened += CalendarOpened;

            this.PickerEnd.PreviewTextInput += Picker_PreviewTextInput;
            this.PickerEnd.SelectedDateChanged += SelectedDateChanged;
            this.PickerEnd.CalendarOpened += CalendarOpened;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Arms the flag so that the next date picked from the opened calendar is treated as a user
        /// edit.
        /// </summary>
        private void CalendarOpened(object sender, RoutedEventArgs e)
        {
            isChangePending = true;
        }
        private void SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag is cleared before the checks below, so one arming is used up by the next
            // selection change even if that change ends up raising nothing.
            if (isChangePending)
            {
                isChangePending = false;

                if (e.AddedItems.Count != 0)
                {
                    var selectedDate = (DateTime?)e.AddedItems[0];
                    // A cleared picker (null) or DateTime.MinValue, the same value as the
                    // properties' default, is not reported.
                    if (selectedDate != null && selectedDate != default(DateTime))
                        OnDateChanged(sender == this.PickerStart ? DateChangeEventArgs.Target.Start
                            : DateChangeEventArgs.Target.End, selectedDate.Value);
                }
            }
        }

        /// <summary>
        /// Any typed character arms the flag; the report comes from the next SelectedDateChanged,
        /// raised when the picker takes in the typed text.
        /// </summary>
        private void Picker_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            isChangePending = true;
        }

        private void OnPeriodChanged(
            DatePeriodChangeEventArgs.MoveTarget target,
            DatePeriodChangeEventArgs.ChangeDirection direction)
        {
            // With no subscribers the request is dropped; the control never moves dates on its
            // own.
            if (PeriodChanged != null)
                PeriodChanged(this, new DatePeriodChangeEventArgs(target, direction));
        }

        private void OnDateChanged(DateChangeEventArgs.Target target, DateTime value)
        {
            if (DateChanged != null)
                DateChanged(this, new DateChangeEventArgs(target, value));
        }

        private void MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            // Period as the target means both ends move together; the Shift handlers below name a
            // single end.
            OnPeriodChanged(DatePeriodChangeEventArgs.MoveTarget.Period,
                DatePeriodChangeEventArgs.ChangeDirection.Left);
        }

        private void MoveRight_Click(object sender, RoutedEventArgs e)
        {
            OnPeriodChanged(DatePeriodChangeEventArgs.MoveTarget.Period,
                DatePeriodChangeEventArgs.ChangeDirection.Right);
        }

        private void ShiftStartLeft_Click(object sender, RoutedEventArgs e)
        {
            OnPeriodChanged(DatePeriodChangeEventArgs.MoveTarget.Start,
                DatePeriodChangeEventArgs.ChangeDirection.Left);
        }

        private void ShiftStartRight_Click(object sender, RoutedEventArgs e)
        {
            OnPeriodChanged(DatePeriodChangeEventArgs.MoveTarget.Start,
                DatePeriodChangeEventArgs.ChangeDirection.Right);
        }

        private void ShiftEndLeft_Click(object sender, RoutedEventArgs e)
        {
            OnPeriodChanged(DatePeriodChangeEventArgs.MoveTarget.End,
                DatePeriodChangeEventArgs.ChangeDirection.Left);
        }

        private void ShiftEndRight_Click(object sender, RoutedEventArgs e)
        {
            OnPeriodChanged(DatePeriodChangeEventArgs.MoveTarget.End,
                DatePeriodChangeEventArgs.ChangeDirection.Right);
        }

        #endregion
    }
}
