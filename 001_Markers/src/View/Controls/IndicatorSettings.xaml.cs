/*
 * Shows or hides the indicator settings panel for the selected indicator type and sets up its
 * controls for that type. SetGUI takes per-control visibilities, the base line maximum and the
 * three period ranges from IndicatorDrawingVisibilityHelper and copies them onto the controls. It
 * fills a sub-type combo only when one of them ends up visible. For Volume, it binds the period
 * and base line width controls to the show-average check box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Markers.Base;
using Markers.View.Charting.UserControls.Badges;
using Markers.View.Charting;

namespace Markers.View.Controls
{
    public partial class IndicatorSettings : UserControl
    {
        public IndicatorSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from outside with the newly selected type; null means nothing is selected.
        /// </summary>
        public void SelectedIndicatorChanged(IndicatorType? type)
        {
            if (type.HasValue)
            {
                indicatorSettings.Visibility = Visibility.Visible;
                SetGUI(type);
            }
            else
            {
                // Only collapses the panel; the controls keep the settings from the last type
                // until a non-null type arrives.
                indicatorSettings.Visibility = Visibility.Collapsed;
            }
        }

        private void SetGUI(IndicatorType? type)
        {
            // The helper is asked for this type with null and false as its other two arguments,
            // and every visibility, maximum and range below comes from this one object.
            IndicatorDrawingVisibilityHelper VisibilityHelper = IndicatorDrawingVisibilityHelper.GetIndicatorDrawingVisibility(type, null, false);
        
            ColorCombo.Visibility = VisibilityHelper.ColorVisibility;
            Color2Combo.Visibility = VisibilityHelper.Color2Visibility;
            Color3Combo.Visibility = VisibilityHelper.Color3Visibility;

            BaseLineWidthUpDown.Visibility = VisibilityHelper.BaseLineVisibility;
            BaseLineWidthUpDown.Max = VisibilityHelper.BaseLineMax;

            SubMATypeCombo.Visibility = VisibilityHelper.SubMATypeVisibility;
            SubMACDTypeCombo.Visibility = VisibilityHelper.SubMACDTypeVisibility;
            SubStochasticTypeCombo.Visibility = VisibilityHelper.SubStochasticTypeVisibility;
            SubATRTypeCombo.Visibility = VisibilityHelper.SubATRTypeVisibility;

            PeriodUpDown.Visibility = VisibilityHelper.PeriodVisibility;
            Period2UpDown.Visibility = VisibilityHelper.Period2Visibility;
            Period3UpDown.Visibility = VisibilityHelper.Period3Visibility;

            ShowHistogramCheckBox.Visibility = VisibilityHelper.ShowHistogramVisibility;

            ShowAverageCheckBox.Visibility = VisibilityHelper.ShowAverageVisibility;
            
            // Each period control gets its minimum, maximum, increment, digit count and mask
            // together, so a control stays within the range of the current type even when it is
            // hidden.
            PeriodUpDown.SetMinMaxIncrementMask(VisibilityHelper.PeriodUpDownMinMax.Min, VisibilityHelper.PeriodUpDownMinMax.Max, VisibilityHelper.PeriodUpDownMinMax.Increment, VisibilityHelper.PeriodUpDownMinMax.Digits, VisibilityHelper.PeriodUpDownMinMax.Mask);
            Period2UpDown.SetMinMaxIncrementMask(VisibilityHelper.Period2UpDownMinMax.Min, VisibilityHelper.Period2UpDownMinMax.Max, VisibilityHelper.Period2UpDownMinMax.Increment, VisibilityHelper.Period2UpDownMinMax.Digits, VisibilityHelper.Period2UpDownMinMax.Mask);
            Period3UpDown.SetMinMaxIncrementMask(VisibilityHelper.Period3UpDownMinMax.Min, VisibilityHelper.Period3UpDownMinMax.Max, VisibilityHelper.Period3UpDownMinMax.Increment, VisibilityHelper.Period3UpDownMinMax.Digits, VisibilityHelper.Period3UpDownMinMax.Mask);

            // The sub-type list is filled only when one of the four sub-type combos is visible, so
            // types without a sub-type leave every combo's ItemsSource untouched.
            if (SubMATypeCombo.Visibility == Visibility.Visible || SubMACDTypeCombo.Visibility == Visibility.Visible || SubStochasticTypeCombo.Visibility == Visibility.Visible || SubATRTypeCombo.Visibility == Visibility.Visible)
            {
                PopulateSubTypeList(type);
            }

            // This runs after the direct Visibility assignments above, so for Volume these
            // bindings replace those values. A direct assignment to Visibility on a later call
            // replaces a OneWay binding, so the binding holds only until another type is
            // configured.
            if (type == IndicatorType.Volume)
            {
                // BooleanToVisibilityConverter maps a checked box to Visible and an unchecked one
                // to Collapsed. The period control therefore appears only while the average is
                // shown.
                PeriodUpDown.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { ElementName = ShowAverageCheckBox.Name, Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter() });
                BaseLineWidthUpDown.SetBinding(UIElement.VisibilityProperty, new Binding("IsChecked") { ElementName = ShowAverageCheckBox.Name, Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter() });
            }
        }

        private void PopulateSubTypeList(IndicatorType? type)
        {
            // All three moving-average types share one combo and list MVASource values, not
            // MAType.
            if (type == IndicatorType.MVA || type == IndicatorType.EMA || type == IndicatorType.WMA)
            {
                SubMATypeCombo.ItemsSource = Enum.GetValues(typeof(MVASource));
            }
            else if (type == IndicatorType.MACD)
            {
                // The MACD combo lists MAType values.
                SubMACDTypeCombo.ItemsSource = Enum.GetValues(typeof(MAType));
            }
            else if (type == IndicatorType.Stochastic)
            {
                SubStochasticTypeCombo.ItemsSource = Enum.GetValues(typeof(StochasticType));
            }
            else if (type == IndicatorType.ATR)
            {
                // Any type not matched here leaves all combos as they are.
                SubATRTypeCombo.ItemsSource = Enum.GetValues(typeof(ATRType));
            }
        }
    }
}
