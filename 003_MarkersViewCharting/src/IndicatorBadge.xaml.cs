/*
 * Code-behind for a badge that shows and edits the settings of the chart element given as its data
 * context. Four dependency properties set its look: background colour and transparency combine
 * into the border's translucent brush, and two flags toggle the frame and the price text. Starting
 * values come from DefaultSettings in the constructor. When the data context becomes a
 * ChartElement, a visibility helper chosen by drawing type or indicator type decides which editors
 * show and what limits the period spinners get. A sub-type combo is then filled from the enum that
 * matches the element and bound back to it.
 */
using Markers.Base;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.UserControls.Badges;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Markers.View.Charting
{
    public partial class IndicatorBadge:UserControl
    {

        public SolidColorBrush BadgeBackground
        {
            get { return (SolidColorBrush)GetValue(BadgeBackgroundProperty); }
            set { SetValue(BadgeBackgroundProperty, value); }
        }
        /// <summary>
        /// The background and transparency callbacks both lead to SetBorderBackground, so changing
        /// either rebuilds the border brush from the current values of both.
        /// </summary>
        public static readonly DependencyProperty BadgeBackgroundProperty =
             DependencyProperty.Register("BadgeBackground", typeof(SolidColorBrush), typeof(IndicatorBadge), new UIPropertyMetadata(new SolidColorBrush( Color.FromRgb(94, 155, 180)), OnBadgeBackgroundPropertyChanged));
        private static void OnBadgeBackgroundPropertyChanged(
         DependencyObject source,
         DependencyPropertyChangedEventArgs e)
        {
            ((IndicatorBadge)source).OnBadgeBackgroundChanged();
        }
        private void OnBadgeBackgroundChanged()
        {
            SetBorderBackground();
        }

        public byte Transparency
        {
            get { return (byte)GetValue(TransparencyProperty); }
            set { SetValue(TransparencyProperty, value); }
        }
        /// <summary>
        /// Transparency is a percentage held in a byte; the default of 70 gives an alpha of 76 in
        /// SetBorderBackground.
        /// </summary>
        public static readonly DependencyProperty TransparencyProperty =
             DependencyProperty.Register("Transparency", typeof(byte), typeof(IndicatorBadge), new UIPropertyMetadata((byte)(70), OnTransparencyPropertyChanged));
        private static void OnTransparencyPropertyChanged(
         DependencyObject source,
         DependencyPropertyChangedEventArgs e)
        {
            ((IndicatorBadge)source).OnTransparencyChanged();
        }
        private void OnTransparencyChanged()
        {
            SetBorderBackground();
        }

        public bool IsVisibleFrame
        {
            get { return (bool)GetValue(IsVisibleFrameProperty); }
            set { SetValue(IsVisibleFrameProperty, value); }
        }
        public static readonly DependencyProperty IsVisibleFrameProperty =
             DependencyProperty.Register("IsVisibleFrame", typeof(bool), typeof(IndicatorBadge), new UIPropertyMetadata(true, OnIsVisibleFramePropetyChanged));

        /// <summary>
        /// This callback passes the new value straight through, while the others read the property
        /// back; both yield the same value.
        /// </summary>
        private static void OnIsVisibleFramePropetyChanged(
         DependencyObject source,
         DependencyPropertyChangedEventArgs e)
        {
            ((IndicatorBadge)source).OnIsVisibleFrameChanged((bool)e.NewValue);
        }
        private void OnIsVisibleFrameChanged(bool isVisible)
        {
            // The frame is hidden by setting the border thickness to 0, not by collapsing the
            // border, so the background brush still shows.
            border.BorderThickness = (isVisible) ? new Thickness(1) : new Thickness(0);
        }

        public bool IsVisibleLastPrice
        {
            get { return (bool)GetValue(IsVisibleLastPriceProperty); }
            set { SetValue(IsVisibleLastPriceProperty, value); }
        }
        public static readonly DependencyProperty IsVisibleLastPriceProperty =
             DependencyProperty.Register("IsVisibleLastPrice", typeof(bool), typeof(IndicatorBadge), new UIPropertyMetadata(true, OnIsVisibleLastPricePropertyChanged));
        private static void OnIsVisibleLastPricePropertyChanged(
         DependencyObject source,
         DependencyPropertyChangedEventArgs e)
        {
            ((IndicatorBadge)source).OnIsVisibleLastPriceChanged();
        }
        private void OnIsVisibleLastPriceChanged()
        {
            // Collapsed also removes the price text from layout, so the badge shrinks instead of
            // leaving a gap.
            priceTextBlock.Visibility = (IsVisibleLastPrice) ? Visibility.Visible : Visibility.Collapsed;
        }

        public IndicatorBadge()
        {
            // InitializeComponent must run first, because the assignments below fire change
            // callbacks that touch border and priceTextBlock.
            InitializeComponent();
            //inital settings       
            BadgeBackground =  DefaultSettings.Instance.BadgeBgColor;
            // A change callback runs only when the value actually changes, so a setting equal to
            // the metadata default (70, true) leaves the XAML state of that part untouched.
            Transparency = DefaultSettings.Instance.BadgeTransparency;
            IsVisibleFrame = DefaultSettings.Instance.BadgeIsVisibleFrame;
            IsVisibleLastPrice = DefaultSettings.Instance.BadgeIsVisibleLastPrice;
            // All editor set-up waits for the data context; until then the badge shows only the
            // styling above.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(MultiBadge_DataContextChanged);
        }

        #region contol set up
        private void SetBorderBackground()
        {
            byte r = BadgeBackground.Color.R;
            byte g = BadgeBackground.Color.G;
            byte b = BadgeBackground.Color.B;
            // Maps a percentage to alpha as 255 * (100 - Transparency) / 100, truncated to a byte:
            // 0 gives 255 (opaque), 70 gives 76.5, stored as 76, and 100 gives 0 (fully clear).
            byte transp = (byte)(255.0 * ((-(((double)(Transparency - 100)) / 100.0))));
            // Only the RGB of BadgeBackground is kept; its own alpha is replaced by the computed
            // value, and a new brush is built each time.
            this.border.Background = new SolidColorBrush(Color.FromArgb(transp, r, g, b));
        }

        protected void MultiBadge_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
          object n= e.NewValue;
          // Null or any non-ChartElement context is ignored, so the editors keep whatever state
          // the last element gave them.
          if (!(n is ChartElement))
          {
               return;
          }
          SetGUI( n as ChartElement);
            return;
        }
        private void SetGUI(ChartElement element)
        {
            // Elements that are neither a ChartDrawing nor an IndicatorSeries keep this freshly
            // built helper.
            IndicatorDrawingVisibilityHelper ind = new IndicatorDrawingVisibilityHelper();
            if (element is ChartDrawing)
            {
                // Drawings are looked up by drawing type with a null indicator argument, and
                // indicators the other way round; false is passed in both cases.
                ind = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility(null, (element as ChartDrawing).ToDrawingType(), false);
            }
            else if (element is IndicatorSeries)
            {
                ind = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility((element as IndicatorSeries).ToIndicatorType(), null, false);
            }
           
            ColorCombo.Visibility = ind.ColorVisibility;
            //color2Combo
            Color2Combo.Visibility = ind.Color2Visibility;
            //color3Combo
            Color3Combo.Visibility = ind.Color3Visibility;

            //baseLine variables
            BaseLineWidthUpDown.Visibility = ind.BaseLineVisibility;
            // The base-line spinner's upper limit also comes from the helper, so it changes with
            // the element type.
            BaseLineWidthUpDown.Max = ind.BaseLineMax;

            //subType variable
            SubTypeCombo.Visibility = ind.SubTypeVisibility;

            //indicator setting variables
            IndicatorSettingsPanel.Visibility = ind.IndicatorSettingsVisibility;

            PeriodUpDown.Visibility = ind.PeriodVisibility;
            Period2Updown.Visibility = ind.Period2Visibility;
            Period3UpDown.Visibility = ind.Period3Visibility;
            ShowHistogramCheckBox.Visibility = ind.ShowHistogramVisibility;
            ShowAverageCheckBox.Visibility = ind.ShowAverageVisibility;
            SquareRootUpDown.Visibility = ind.SquareRootVisibility;
                                   
            // Each period spinner gets its minimum, maximum, step, digit count and mask from the
            // helper, matching the element just chosen.
            PeriodUpDown.SetMinMaxIncrementMask(ind.PeriodUpDownMinMax.Min, ind.PeriodUpDownMinMax.Max, ind.PeriodUpDownMinMax.Increment, ind.PeriodUpDownMinMax.Digits, ind.PeriodUpDownMinMax.Mask);
            Period2Updown.SetMinMaxIncrementMask(ind.Period2UpDownMinMax.Min, ind.Period2UpDownMinMax.Max, ind.Period2UpDownMinMax.Increment, ind.Period2UpDownMinMax.Digits, ind.Period2UpDownMinMax.Mask);
            Period3UpDown.SetMinMaxIncrementMask(ind.Period3UpDownMinMax.Min, ind.Period3UpDownMinMax.Max, ind.Period3UpDownMinMax.Increment, ind.Period3UpDownMinMax.Digits, ind.Period3UpDownMinMax.Mask);
            


          
            // For Volume, SetBinding replaces the local visibility set above, so the period and
            // base-line editors show only while the ShowAverage checkbox is ticked.
            if (element is Volume)
            {
                PeriodUpDown.SetBinding(UpDown.VisibilityProperty, new System.Windows.Data.Binding("IsChecked") { ElementName = ShowAverageCheckBox.Name, Mode = System.Windows.Data.BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
                BaseLineWidthUpDown.SetBinding(UpDown.VisibilityProperty, new System.Windows.Data.Binding("IsChecked") { ElementName = ShowAverageCheckBox.Name, Mode = System.Windows.Data.BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            }
            
            // This tests the visibility just copied from the helper, so the list is filled only
            // for elements whose helper shows the sub-type editor.
            if (SubTypeCombo.Visibility == Visibility.Visible)
            {
                PopulateSubTypeList(element);
            }
                        
         }

        protected void PopulateSubTypeList(ChartElement element)
        {              
                        
            Array listSource;
            // The binding uses the element itself as its source, and TwoWay makes a choice in the
            // combo write the enum value back to the element.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding()
            {
                Source = element,
                Mode = System.Windows.Data.BindingMode.TwoWay
            };

            if (element is MACD)
            {
                listSource = Enum.GetValues(typeof(MAType));
                binding.Path = new System.Windows.PropertyPath(MACD.MACDTypeProperty.Name);
            }
            else if (element is Markers.View.Charting.Indicators.Stochastic)
            {
                listSource = Enum.GetValues(typeof(StochasticType));
                binding.Path = new System.Windows.PropertyPath(Markers.View.Charting.Indicators.Stochastic.StochasticTypeProperty.Name);
            }
            else if (element is ATR)
            {
                listSource = Enum.GetValues(typeof(ATRType));
                binding.Path = new System.Windows.PropertyPath(ATR.ATRTypeProperty.Name);
            }
            else
            {
                // Any element other than MACD, Stochastic or ATR falls through to the
                // moving-average source list and MASeries' property.
                listSource = Enum.GetValues(typeof(MVASource));
                binding.Path = new System.Windows.PropertyPath(MASeries.MVATypeProperty.Name);
            }


            // ItemsSource is set before the binding, so the element's current value can match an
            // item as soon as the binding applies.
            SubTypeCombo.ItemsSource = listSource;
            SubTypeCombo.SetBinding(ComboBox.SelectedItemProperty, binding);

        }
        #endregion
    }
}
