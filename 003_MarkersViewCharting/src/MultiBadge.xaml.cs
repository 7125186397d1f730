/*
 * Edits settings of one or more selected chart elements and styles its own badge border. The
 * border colour comes from BadgeBackground with Transparency turned into an alpha value, and
 * IsVisibleFrame switches a one-pixel frame; the constructor seeds all three from DefaultSettings.
 * When the DataContext becomes a MultiBadgeContext, the drawings are scanned to pick which
 * settings panels to show: a single-type selection with a ChartElement gets per-element visibility
 * and ranges from IndicatorDrawingVisibilityHelper, while mixed groups collapse most panels. The
 * control also edits a sorted list of percentage levels, stored as fractions, and keeps ZigZag's
 * two periods from crossing.
 */
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.UserControls.Badges;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Series;
using Markers.Base;
using Markers.View.Charting.Panels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Markers.View.Charting
{
	/// <summary>
	/// Interaction logic for MultiBadge.xaml
	/// </summary>
	public partial class MultiBadge
    {
        #region ---------------------- CHART BADGE BACKGROUND SETTINGS ----------------------

        /// <summary>
        /// The constructor overwrites this default with DefaultSettings, and each change rebuilds
        /// the border brush from only the red, green and blue channels, so this brush's own alpha
        /// is ignored.
        /// </summary>
        public static readonly DependencyProperty BadgeBackgroundProperty = DependencyProperty.Register(
            "BadgeBackground",
            typeof(SolidColorBrush), 
            typeof(MultiBadge), 
            new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(94, 155, 180)),
                OnBadgeBackgroundPropertyChanged));

        public SolidColorBrush BadgeBackground
        {
            get { return (SolidColorBrush)GetValue(BadgeBackgroundProperty); }
            set { SetValue(BadgeBackgroundProperty, value); }
        }

        private static void OnBadgeBackgroundPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MultiBadge).OnBadgeBackgroundChanged();
        }

        private void OnBadgeBackgroundChanged()
        {
            SetBorderBackground();
        }

        /// <summary>
        /// Read as a percentage from 0 (opaque) to 100 (fully transparent); SetBorderBackground
        /// turns it into the alpha channel.
        /// </summary>
        public static readonly DependencyProperty TransparencyProperty = DependencyProperty.Register(
            "Transparency",
            typeof(byte),
            typeof(MultiBadge),
            new UIPropertyMetadata((byte)70,
                OnTransparencyPropertyChanged));

        public byte Transparency
        {
            get { return (byte)GetValue(TransparencyProperty); }
            set { SetValue(TransparencyProperty, value); }
        }

        private static void OnTransparencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MultiBadge).OnTransparencyChanged();
        }

        private void OnTransparencyChanged()
        {
            SetBorderBackground();
        }

        public static readonly DependencyProperty IsVisibleFrameProperty = DependencyProperty.Register(
            "IsVisibleFrame",
            typeof(bool),
            typeof(MultiBadge),
            new UIPropertyMetadata(true,
                OnIsVisibleFramePropetyChanged));

        public bool IsVisibleFrame
        {
            get { return (bool)GetValue(IsVisibleFrameProperty); }
            set { SetValue(IsVisibleFrameProperty, value); }
        }

        private static void OnIsVisibleFramePropetyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as MultiBadge).OnIsVisibleFrameChanged((bool)e.NewValue);
        }

        private void OnIsVisibleFrameChanged(bool isVisible)
        {
            // The frame is either one pixel on every side or removed.
            border.BorderThickness = isVisible ? new Thickness(1) : new Thickness(0);
        }
        #endregion

        private IndicatorDrawingVisibilityHelper helper;

        public MultiBadge()
        {
            InitializeComponent();
            InitializeHorizontalAlignments();

            // These setters go through the change callbacks above, which rebuild the border brush
            // or frame whenever the new value differs from the current one.
            BadgeBackground = DefaultSettings.Instance.BadgeBgColor;
            Transparency = DefaultSettings.Instance.BadgeTransparency;
            IsVisibleFrame = DefaultSettings.Instance.BadgeIsVisibleFrame;

            // Enter in the value box and Delete in the percent list are handled in OnKeyUp; the
            // preview handler filters what can be typed.
            this.DataContextChanged += MultiBadge_DataContextChanged;
            ValueTextBox.KeyUp += OnKeyUp;
            ValueTextBox.PreviewTextInput += ValueTextBox_PreviewTextInput;
            PercentListBox.KeyUp += OnKeyUp;
        }

        private void SetBorderBackground()
        {
            byte r = BadgeBackground.Color.R;
            byte g = BadgeBackground.Color.G;
            byte b = BadgeBackground.Color.B;
            // Inverts the percentage into alpha: alpha = 255 × (100 − Transparency) / 100,
            // truncated by the byte cast. Transparency 70 gives 255 × 30 / 100 = 76.5, so alpha
            // 76; 0 gives 255 and 100 gives 0.
            var alpha = (byte)(255.0 * -(Transparency - 100) / 100.0);
            border.Background = new SolidColorBrush(Color.FromArgb(alpha, r, g, b));
        }

        private void InitializeHorizontalAlignments()
        {
            // Each alignment value is paired with its display name, so the combo box items are
            // KeyValuePair entries with the enum value as key.
            var dict = new Dictionary<DrawElementTextHorizontalAlignment, string>();

            foreach (var alignment in Enum.GetValues(typeof(DrawElementTextHorizontalAlignment)).Cast<DrawElementTextHorizontalAlignment>().ToList())
                dict.Add(alignment, alignment.FriendlyName());

            HorizontalAlignmentsCombobox.ItemsSource = dict;
        }

        protected void MultiBadge_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any DataContext that is not a MultiBadgeContext, null included, leaves the panels as
            // they were.
            MultiBadgeContext multiBadgeContext = e.NewValue as MultiBadgeContext;

            if (multiBadgeContext == null)
                return;

            bool isSymbolExist = false, isTextExist = false, isOneType = true;

            // The scan runs only for two or more drawings; with zero or one the symbol and text
            // flags stay false and isOneType stays true.
            if (multiBadgeContext.ChartDrawings.Count > 1)
            {
                Type firstDrawingType = multiBadgeContext.ChartDrawings[0].GetType();
                foreach (ChartDrawing chartDrawing in multiBadgeContext.ChartDrawings)
                {
                    if (chartDrawing is Symbol)
                        isSymbolExist = true;
                    else if (chartDrawing is Drawings.Text)
                        isTextExist = true;

                    // Runtime types are compared exactly, so a subclass of the first drawing's
                    // type counts as a different type.
                    if (isOneType && firstDrawingType != chartDrawing.GetType())
                        isOneType = false;
                }
            }

            // Full per-element settings need both a ChartElement and a single-type selection.
            // Mixed groups fall through: with any Symbol or Text drawing even the base line width
            // is hidden; otherwise base line width is shown and the other panels those methods
            // toggle are collapsed.
            if (multiBadgeContext.ChartElement != null && isOneType)
            {
                SetGUI(multiBadgeContext.ChartElement);
            }
            else
            {
                if (isSymbolExist || isTextExist)
                {
                    SetGUIGroupContainSymbol();
                }
                else
                {
                    SetGUIColorAndBaseLineWidth();
                }
            }
        }

        /// <summary>
        /// Filters keystrokes before they reach the box: digits always pass, a decimal separator of
        /// either the current or invariant culture passes only if the text has none yet, and
        /// anything else is blocked. With text "12", typing "." passes, then "5" passes, and a
        /// second "." is blocked. The check looks at the text before insertion and does not account
        /// for a selection being replaced.
        /// </summary>
        private void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var text = ValueTextBox.Text; 

            var decimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            var invariantSepartor = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator;

            bool isSeparatorExist = text.Contains(decimalSeparator) || text.Contains(invariantSepartor);

            int d = 0;
            if (!int.TryParse(e.Text, out d))
                if (isSeparatorExist || (e.Text != decimalSeparator && e.Text != invariantSepartor))
                    e.Handled = true;
        }

        private void SetGUIColorAndBaseLineWidth()
        {
            BaseLineWidthUpDown.Visibility = Visibility.Visible;
            SubTypeCombo.Visibility = Visibility.Collapsed;
            IndicatorSettingsPanel.Visibility = Visibility.Collapsed;
            FibonacciSettingsPanel.Visibility = Visibility.Collapsed;
            SquareRootUpDown.Visibility = Visibility.Collapsed;
            TextSettingsPanel.Visibility = Visibility.Collapsed;
            FibonacciEditPanel.Visibility = Visibility.Collapsed;
            AlignmentSettingsPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Differs from SetGUIColorAndBaseLineWidth only in collapsing BaseLineWidthUpDown too.
        /// </summary>
        private void SetGUIGroupContainSymbol()
        {
            BaseLineWidthUpDown.Visibility = Visibility.Collapsed;
            SubTypeCombo.Visibility = Visibility.Collapsed;
            IndicatorSettingsPanel.Visibility = Visibility.Collapsed;
            FibonacciSettingsPanel.Visibility = Visibility.Collapsed;
            SquareRootUpDown.Visibility = Visibility.Collapsed;
            TextSettingsPanel.Visibility = Visibility.Collapsed;
            FibonacciEditPanel.Visibility = Visibility.Collapsed;
            AlignmentSettingsPanel.Visibility = Visibility.Collapsed;
        }

        private void SetGUI(ChartElement element)
        {
            // Elements that are neither a ChartDrawing, an IndicatorSeries nor a MarkerLine keep
            // this freshly constructed helper's values.
            helper = new IndicatorDrawingVisibilityHelper();

            if (element is ChartDrawing)
                helper = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility(null, (element as ChartDrawing).ToDrawingType(), false);
            else if (element is IndicatorSeries)
                helper = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility((element as IndicatorSeries).ToIndicatorType(), null, false);
            else if (element is MarkerLine)
                helper = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility(null, null, true);

            MarkerLineValueUpDown.Visibility = helper.MarkerLineValueVisibility;
            MarkerLineValueUpDown.SetMinMaxIncrementMask(helper.MarkerLineValueMinMax.Min, helper.MarkerLineValueMinMax.Max, helper.MarkerLineValueMinMax.Increment, helper.MarkerLineValueMinMax.Digits, helper.MarkerLineValueMinMax.Mask);

            BaseLineWidthUpDown.Visibility = helper.BaseLineVisibility;
            BaseLineWidthUpDown.Max = helper.BaseLineMax;

            SubTypeCombo.Visibility = helper.SubTypeVisibility;

            IndicatorSettingsPanel.Visibility = helper.IndicatorSettingsVisibility;

            PeriodUpDown.Visibility = helper.PeriodVisibility;
            Period2Updown.Visibility = helper.Period2Visibility;
            Color2Combo.Visibility = helper.Color2Visibility;
            Color3Combo.Visibility = helper.Color3Visibility;

            FibonacciSettingsPanel.Visibility = helper.FibonacciSettingsPanelVisibility;
            SquareRootUpDown.Visibility = helper.SquareRootVisibility;

            TextSettingsPanel.Visibility = helper.TextSettingsVisibility;

            FibonacciEditPanel.Visibility = helper.FibonacciEditPanelVisibility;

            AlignmentSettingsPanel.Visibility = helper.AlignmentSettingsPanelVisibility;

            // ZigZag needs Period above Period2, so the ranges are narrowed from the current
            // values before being applied: Period 12 and Period2 5 give Period a minimum of 6 and
            // Period2 a maximum of 11.
            if (element is ZigZag)
            {
                helper.PeriodUpDownMinMax.Min = (double)((element as ZigZag).Period2 + 1);
                helper.Period2UpDownMinMax.Max = (double)((element as ZigZag).Period - 1);
            }

            PeriodUpDown.SetMinMaxIncrementMask(helper.PeriodUpDownMinMax.Min, helper.PeriodUpDownMinMax.Max, helper.PeriodUpDownMinMax.Increment, helper.PeriodUpDownMinMax.Digits, helper.PeriodUpDownMinMax.Mask);
            Period2Updown.SetMinMaxIncrementMask(helper.Period2UpDownMinMax.Min, helper.Period2UpDownMinMax.Max, helper.Period2UpDownMinMax.Increment, helper.Period2UpDownMinMax.Digits, helper.Period2UpDownMinMax.Mask);

            // The subtype list and its binding are only built when the helper shows the combo box.
            if (SubTypeCombo.Visibility == Visibility.Visible)
                PopulateSubTypeList(element);
        }

        protected void PopulateSubTypeList(ChartElement element)
        {
            Array array;

            // SelectedItem is bound two-way to the element, so picking an entry writes the enum
            // value straight back into it; the property path below is taken from the dependency
            // property's registered name.
            var binding = new Binding
            {
                Source = element,
                Mode = BindingMode.TwoWay
            };

            if (element is MACD)
            {
                array = Enum.GetValues(typeof(MAType));
                binding.Path = new PropertyPath(MACD.MACDTypeProperty.Name);
            }
            else if (element is Stochastic)
            {
                array = Enum.GetValues(typeof(StochasticType));
                binding.Path = new PropertyPath(Stochastic.StochasticTypeProperty.Name);
            }
            else if (element is ATR)
            {
                array = Enum.GetValues(typeof(ATRType));
                binding.Path = new PropertyPath(ATR.ATRTypeProperty.Name);
            }
            else
            {
                // Any element other than MACD, Stochastic or ATR gets the MVASource list bound to
                // the MASeries MVA type property.
                array = Enum.GetValues(typeof(MVASource));
                binding.Path = new PropertyPath(MASeries.MVATypeProperty.Name);
            }

            SubTypeCombo.ItemsSource = array;
            SubTypeCombo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, binding);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the value box adds a level; Delete in a list box using this handler, here
            // the percent list, removes the selected one.
            if (sender == ValueTextBox && e.Key == Key.Return)
            {
                AddPercentItem();
            }
            else if (sender is System.Windows.Controls.ListBox && e.Key == Key.Delete)
            {
                RemovePercentItem();
            }
        }

        private void AddPercent_Click(object sender, RoutedEventArgs e)
        {
            AddPercentItem();
        }

        private void DeletePercent_Click(object sender, RoutedEventArgs e)
        {
            RemovePercentItem();
        }

        protected void AddPercentItem()
        {
            float value;
            // The current culture's decimal separator is swapped for the invariant one so the text
            // parses the same in any culture; with a comma separator, "61,8" becomes "61.8".
            if (float.TryParse(ValueTextBox.Text.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, NumberFormatInfo.InvariantInfo.NumberDecimalSeparator), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                if (PercentListBox.ItemsSource != null)
                {
                    var collection = (ObservableCollection<float>)PercentListBox.ItemsSource;
                    // Typed values are percentages stored as fractions. The list must be sorted
                    // ascending; BinarySearch on a copy returns the complement of the insertion
                    // point when the value is absent, so inserting at ~index keeps the order.
                    // Typing 61.8 with 0.5 and 0.786 present inserts 0.618 between them; a value
                    // already present is skipped, as are typed values 0 and 1.
                    var index = collection.ToList().BinarySearch(value / 100);
                    if (index < 0 && value != 0 && value != 1)
                        collection.Insert(~index, value / 100);
                }

                // The box is cleared after any successful parse, even when nothing was inserted.
                ValueTextBox.Text = string.Empty;
            }
        }

        protected void RemovePercentItem()
        {
            // Removes the first entry equal to the selected value; AddPercentItem keeps duplicates
            // out.
            if (PercentListBox.ItemsSource != null && PercentListBox.SelectedItem != null)
                ((ObservableCollection<float>)PercentListBox.ItemsSource).Remove((float)PercentListBox.SelectedItem);
        }

        private void PeriodUpDown_ValueChanged(object sender)
        {
            // While the user edits, the ZigZag limits set in SetGUI are kept in step: Period2's
            // maximum follows Period − 1, and in the handler below Period's minimum follows
            // Period2 + 1.
            if (this.DataContext != null && (this.DataContext as MultiBadgeContext).ChartElement is ZigZag)
                Period2Updown.Max = PeriodUpDown.Value - 1;
        }

        private void Period2Updown_ValueChanged(object sender)
        {
            if (this.DataContext != null && (this.DataContext as MultiBadgeContext).ChartElement is ZigZag)
                PeriodUpDown.Min = Period2Updown.Value + 1;
        }
    }
}
