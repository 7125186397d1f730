/*
 * Works out which fields of an indicator or drawing settings panel are shown, and the limits of
 * its numeric spinners, from an optional indicator type, an optional drawing type and a
 * marker-line flag. The constructor sets a starting state with the panels collapsed and
 * whole-number period spinners from 1 to 100. The static factory builds on that state. It turns
 * panels on by comparing the two types against fixed lists, then adjusts the spinner limits for a
 * few indicators. The result is a plain property bag whose values are fixed once the factory
 * returns.
 */
namespace Markers.View.Charting.UserControls.Badges
{
    using Markers.Base;
    using System;
    using System.Windows;

    /// <summary>
    /// Each Visibility property drives one settings control. Each UpDownMinMax property holds the
    /// range, step, decimal places and input mask for one numeric spinner.
    /// </summary>
    public class IndicatorDrawingVisibilityHelper
    {
        public Visibility ColorVisibility { get; set; }

        public Visibility Color2Visibility { get; set; }

        public Visibility Color3Visibility { get; set; }

        public Visibility PeriodVisibility { get; set; }

        public Visibility Period2Visibility { get; set; }

        public Visibility Period3Visibility { get; set; }

        public Visibility BaseLineVisibility { get; set; }

        /// <summary>
        /// Upper limit for the baseline value. The constructor's 1 is replaced by the factory with
        /// 10 or 100, depending on the drawing type.
        /// </summary>
        public double BaseLineMax { get; set; }

        public Visibility SubTypeVisibility { get; set; }

        public Visibility SubMATypeVisibility { get; set; }

        public Visibility SubMACDTypeVisibility { get; set; }

        public Visibility SubStochasticTypeVisibility { get; set; }

        public Visibility SubATRTypeVisibility { get; set; }

        public Visibility ShowHistogramVisibility { get; set; }

        public Visibility ShowAverageVisibility { get; set; }

        /// <summary>
        /// The three period spinners each get their own UpDownMinMax instance from the constructor,
        /// so the factory can change one spinner's limits without touching the others.
        /// </summary>
        public UpDownMinMax PeriodUpDownMinMax { get; set; }

        public UpDownMinMax Period2UpDownMinMax { get; set; }

        public UpDownMinMax Period3UpDownMinMax { get; set; }

        public Visibility SquareRootVisibility { get; set; }

        public Visibility FibonacciSettingsPanelVisibility { get; set; }

        public Visibility FibonacciEditPanelVisibility { get; set; }

        public Visibility IndicatorSettingsVisibility { get; set; }

        public Visibility TextSettingsVisibility { get; set; }

        public Visibility MarkerLineValueVisibility { get; set; }

        /// <summary>
        /// The factory never changes this range. It only matters when MarkerLineValueVisibility is
        /// turned on.
        /// </summary>
        public UpDownMinMax MarkerLineValueMinMax { get; set; }

        public Visibility AlignmentSettingsPanelVisibility { get; set; }

        /// <summary>
        /// These defaults are the fallback for any indicator or drawing that the factory's
        /// comparisons do not match.
        /// </summary>
        public IndicatorDrawingVisibilityHelper()
        {
            ColorVisibility = Visibility.Collapsed;
            Color2Visibility = Visibility.Collapsed;
            Color3Visibility = Visibility.Collapsed;
            PeriodVisibility = Visibility.Collapsed;
            Period2Visibility = Visibility.Collapsed;
            Period3Visibility = Visibility.Collapsed;
            BaseLineVisibility = Visibility.Collapsed;
            BaseLineMax = 1;
            SubTypeVisibility = Visibility.Collapsed;
            SubMATypeVisibility = Visibility.Collapsed;
            SubStochasticTypeVisibility = Visibility.Collapsed;
            SubATRTypeVisibility = Visibility.Collapsed;
            ShowHistogramVisibility = Visibility.Collapsed;
            ShowAverageVisibility = Visibility.Collapsed;
            // Whole numbers from 1 to 100 in steps of 1 remain the period limits for every
            // indicator not handled in the final if/else chain of the factory.
            PeriodUpDownMinMax = new UpDownMinMax
            {
                Max = 100,
                Min = 1,
                Increment = 1,
                Digits = 0,
                Mask = UpDown.MaskType.Integer
            };
            Period2UpDownMinMax = new UpDownMinMax
            {
                Max = 100,
                Min = 1,
                Increment = 1,
                Digits = 0,
                Mask = UpDown.MaskType.Integer
            };
            Period3UpDownMinMax = new UpDownMinMax
            {
                Max = 100,
                Min = 1,
                Increment = 1,
                Digits = 0,
                Mask = UpDown.MaskType.Integer
            };
            SquareRootVisibility = Visibility.Collapsed;
            FibonacciSettingsPanelVisibility = Visibility.Collapsed;
            FibonacciEditPanelVisibility = Visibility.Collapsed;
            IndicatorSettingsVisibility = Visibility.Collapsed;
            TextSettingsVisibility = Visibility.Collapsed;
            MarkerLineValueVisibility = Visibility.Collapsed;
            // The range is symmetric around zero, so negative values can be entered, down to -999.
            MarkerLineValueMinMax = new UpDownMinMax
            {
                Max = 999,
                Min = -999,
                Increment = 1,
                Digits = 0,
                Mask = UpDown.MaskType.Integer
            };
            AlignmentSettingsPanelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each call creates a fresh instance, so callers can change the result without affecting
        /// other panels. The lifted == operator on a null nullable enum compares false against
        /// every member. With only a drawing type, the indicator-specific fields therefore fall
        /// back to their collapsed branch, except those chosen by negation.
        /// </summary>
        public static IndicatorDrawingVisibilityHelper GetIndicatorDrawingVisibility(IndicatorType? indicatorType, DrawingType? drawingType, bool isMarkerLine)
        {
            var visibility = new IndicatorDrawingVisibilityHelper();
            // The marker-line flag is independent of both types and can combine with either an
            // indicator or a drawing.
            if (isMarkerLine)
            {
                visibility.MarkerLineValueVisibility = Visibility.Visible;
            }

            // Any non-null indicator type, whatever its value, shows the indicator settings
            // section.
            if (indicatorType != null)
            {
                visibility.IndicatorSettingsVisibility = Visibility.Visible;
            }
            else
            {
                visibility.IndicatorSettingsVisibility = Visibility.Collapsed;
            }

            // The first colour is shown for every combination of arguments, including both types
            // null.
            visibility.ColorVisibility = Visibility.Visible;
            // For example, MACD matches both this list and the next, so it shows three colours,
            // while RSI shows only two.
            visibility.Color2Visibility =
                indicatorType == IndicatorType.MACD
                || indicatorType == IndicatorType.Stochastic
                || indicatorType == IndicatorType.Pivot
                || indicatorType == IndicatorType.ADX
                || indicatorType == IndicatorType.PPO
                || indicatorType == IndicatorType.RSI
                || indicatorType == IndicatorType.TRIX
                || indicatorType == IndicatorType.Volume
                ? Visibility.Visible
                : Visibility.Collapsed;
            visibility.Color3Visibility =
                indicatorType == IndicatorType.MACD
                || indicatorType == IndicatorType.Pivot
                || indicatorType == IndicatorType.ADX
                || indicatorType == IndicatorType.Volume
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The baseline is shown for everything except AccumlationDistribution, including
            // drawings and a null indicatorType.
            visibility.BaseLineVisibility = indicatorType == IndicatorType.AccumlationDistribution ? Visibility.Collapsed : Visibility.Visible;
            // This comparison depends on the order of DrawingType: Text and every member
            // declared at or after Bull (the symbols) get a limit of 100, and all others get 10.
            // Adding or reordering members changes which drawings get the larger limit. A null
            // drawingType compares false, so it gets 10.
            visibility.BaseLineMax = drawingType == DrawingType.Text || drawingType >= DrawingType.Bull ? 100 : 10;

            // The three moving average kinds share one sub-type selector.
            visibility.SubMATypeVisibility =
            indicatorType == IndicatorType.MVA || indicatorType == IndicatorType.EMA || indicatorType == IndicatorType.WMA
                ? Visibility.Visible
                : Visibility.Collapsed;
            visibility.SubMACDTypeVisibility = indicatorType == IndicatorType.MACD ? Visibility.Visible : Visibility.Collapsed;
            visibility.SubStochasticTypeVisibility = indicatorType == IndicatorType.Stochastic ? Visibility.Visible : Visibility.Collapsed;
            visibility.SubATRTypeVisibility = indicatorType == IndicatorType.ATR ? Visibility.Visible : Visibility.Collapsed;
            // This reads the four sub-type values assigned just above, so it must stay after them.
            // Moved earlier, it would read constructor defaults instead of the computed values.
            visibility.SubTypeVisibility = visibility.SubATRTypeVisibility == Visibility.Visible
                || visibility.SubMATypeVisibility == Visibility.Visible
                || visibility.SubStochasticTypeVisibility == Visibility.Visible
                || visibility.SubMACDTypeVisibility == Visibility.Visible ?
                Visibility.Visible : Visibility.Collapsed;

            // The period field is chosen by exclusion. A null indicator type, as with a pure
            // drawing, leaves it Visible.
            visibility.PeriodVisibility = indicatorType == IndicatorType.OBV
                || indicatorType == IndicatorType.AccumlationDistribution
                || indicatorType == IndicatorType.Pivot
                ? Visibility.Collapsed
                : Visibility.Visible;

            visibility.Period2Visibility =
            indicatorType == IndicatorType.Bollinger
            || indicatorType == IndicatorType.PPO
            || indicatorType == IndicatorType.PVO
            || indicatorType == IndicatorType.MACD
            || indicatorType == IndicatorType.SAR
            || indicatorType == IndicatorType.Stochastic
            || indicatorType == IndicatorType.ZigZag
            || indicatorType == IndicatorType.RSI
            || indicatorType == IndicatorType.TRIX
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Stochastic, MACD and PPO are the indicators with three period inputs. For example,
            // Stochastic shows Period, Period2 and Period3.
            visibility.Period3Visibility = indicatorType == IndicatorType.Stochastic
                || indicatorType == IndicatorType.MACD
                || indicatorType == IndicatorType.PPO
                ? Visibility.Visible
                : Visibility.Collapsed;
            visibility.ShowHistogramVisibility = indicatorType == IndicatorType.MACD ? Visibility.Visible : Visibility.Collapsed;
            visibility.ShowAverageVisibility = indicatorType == IndicatorType.Volume ? Visibility.Visible : Visibility.Collapsed;

            // Only the HVTA drawing shows the square-root option.
            visibility.SquareRootVisibility = drawingType == DrawingType.HVTA ? Visibility.Visible : Visibility.Collapsed;

            // The settings and edit panels use the same three Fibonacci drawing types. The two
            // lists have to be kept in step when a Fibonacci variant is added.
            visibility.FibonacciSettingsPanelVisibility = drawingType == DrawingType.Fibonacci
                || drawingType == DrawingType.FibonacciVertical
                || drawingType == DrawingType.FibonacciExtension
                ? Visibility.Visible
                : Visibility.Collapsed;

            visibility.FibonacciEditPanelVisibility = drawingType == DrawingType.Fibonacci
                || drawingType == DrawingType.FibonacciVertical
                || drawingType == DrawingType.FibonacciExtension
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The Text drawing also gets the larger BaseLineMax of 100 from the comparison above.
            visibility.TextSettingsVisibility = drawingType == DrawingType.Text ? Visibility.Visible : Visibility.Collapsed;

            // The price label alignment covers the two drawings that have one, HorizontalLine and
            // HorizontalParallel.
            visibility.AlignmentSettingsPanelVisibility = drawingType == DrawingType.HorizontalLine
                || drawingType == DrawingType.HorizontalParallel
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The limit adjustments run last and change the spinner instances the constructor
            // created. Because this is an else-if chain, at most one branch applies.
            if (indicatorType == IndicatorType.SAR)
            {
                // SAR turns the first two period fields into decimal inputs from 0 to 0.2. The
                // first field steps by 0.001 and shows 3 digits (for example 0.015). The second
                // steps by 0.01 and shows 2 digits.
                visibility.PeriodUpDownMinMax.Max = visibility.Period2UpDownMinMax.Max = 0.2;
                visibility.PeriodUpDownMinMax.Increment = 0.001;
                visibility.PeriodUpDownMinMax.Digits = 3;
                visibility.Period2UpDownMinMax.Increment = 0.01;
                visibility.Period2UpDownMinMax.Digits = 2;
                visibility.PeriodUpDownMinMax.Min = 0;
                visibility.Period2UpDownMinMax.Min = 0;
                // Both masks switch to Decimal to go with the fractional steps set above. The
                // third period spinner keeps its integer settings.
                visibility.Period2UpDownMinMax.Mask = visibility.PeriodUpDownMinMax.Mask = UpDown.MaskType.Decimal;
            }
            else if (indicatorType == IndicatorType.Bollinger)
            {
                // Only the second period field changes for Bollinger: 1 to 5 in steps of 0.5 with
                // one decimal, for example 2.5. Its minimum stays 1, and the first field stays a
                // whole number from 1 to 100.
                visibility.Period2UpDownMinMax.Max = 5;
                visibility.Period2UpDownMinMax.Increment = 0.5;
                visibility.Period2UpDownMinMax.Digits = 1;
                visibility.Period2UpDownMinMax.Mask = UpDown.MaskType.Decimal;
            }
            else if (indicatorType == IndicatorType.AccumlationDistribution || indicatorType == IndicatorType.OBV || indicatorType == IndicatorType.Volume || indicatorType == IndicatorType.CMF || indicatorType == IndicatorType.ATR || indicatorType == IndicatorType.ROC)
            {
                // This chain assigns 999 to the first and third period spinners' maximum. Their
                // minimum, step, digits and mask keep the constructor values, and the second
                // spinner keeps its limit of 100.
                visibility.PeriodUpDownMinMax.Max = visibility.Period3UpDownMinMax.Max = visibility.Period3UpDownMinMax.Max = 999;
            }
            else if (indicatorType == IndicatorType.Momentum)
            {
                // For Momentum the lowest period becomes 2 and the upper limit stays 100.
                visibility.PeriodUpDownMinMax.Min = 2;
            }

            return visibility;
        }
    }

    /// <summary>
    /// Limits for one numeric spinner. Digits is the number of decimal places shown and is matched
    /// to Increment: 0 for a step of 1, 3 for a step of 0.001. Mask selects integer or decimal
    /// input.
    /// </summary>
    public class UpDownMinMax
    {
        public double Max { get; set; }

        public double Min { get; set; }

        public double Increment { get; set; }

        public UpDown.MaskType Mask { get; set; }

        public int Digits { get; set; }
    }
}
