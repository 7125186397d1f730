/*
 * Holds the visibility flags and header captions that a stop-settings view binds to, so that only
 * the input fields belonging to the chosen stop type are shown. The constructor starts from a base
 * layout with the first header visible, every parameter field collapsed and default captions. The
 * static factory GetStopHelper then builds a fresh instance and switches on the stop type to make
 * the matching fields visible and relabel headers. Each property setter compares before storing
 * and raises PropertyChanged only on a real change, so a bound view refreshes only for values that
 * differ. A new instance is produced for each call rather than one being reconfigured.
 */
namespace Markers.View.Charting.Core.Trading
{
    using Markers.Base.Enums;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// A bindable state object whose values are set by GetStopHelper. Every property is public and
    /// raises notifications, so changes made later also reach the bound view.
    /// </summary>
    public class StopHelper : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged

        /// <summary>
        /// Stays null until a listener subscribes, which is why OnPropertyChanged checks it before
        /// raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private Visibility parameter1HeaderVisibilty;
        /// <summary>
        /// Shows or hides the caption above the first parameter column. Like every setter in this
        /// class, it stores and notifies only when the new value differs, so assigning the same
        /// value twice raises at most one event.
        /// </summary>
        public Visibility Parameter1HeaderVisibilty
        {
            get { return this.parameter1HeaderVisibilty; }
            set
            {
                if (this.parameter1HeaderVisibilty != value)
                {
                    this.parameter1HeaderVisibilty = value;
                    this.OnPropertyChanged("Parameter1HeaderVisibilty");
                }
            }
        }

        private string parameter1HeaderText;
        /// <summary>
        /// Caption of the first parameter column. The constructor gives it a default that
        /// GetStopHelper replaces for the percent, Donchian, SuperTrend and percent trailing cases.
        /// </summary>
        public string Parameter1HeaderText
        {
            get { return this.parameter1HeaderText; }
            set
            {
                if (this.parameter1HeaderText != value)
                {
                    this.parameter1HeaderText = value;
                    this.OnPropertyChanged("Parameter1HeaderText");
                }
            }
        }

        private Visibility fixStopParamVisibility;
        /// <summary>
        /// Input for the fixed stop value, made visible only for StopType.FixStop.
        /// </summary>
        public Visibility FixStopParamVisibility
        {
            get { return this.fixStopParamVisibility; }
            set
            {
                if (this.fixStopParamVisibility != value)
                {
                    this.fixStopParamVisibility = value;
                    this.OnPropertyChanged("FixStopParamVisibility");
                }
            }
        }

        private Visibility percentStopParamVisibility;
        /// <summary>
        /// Input for the percentage stop, made visible only for StopType.PercentStop.
        /// </summary>
        public Visibility PercentStopParamVisibility
        {
            get { return this.percentStopParamVisibility; }
            set
            {
                if (this.percentStopParamVisibility != value)
                {
                    this.percentStopParamVisibility = value;
                    this.OnPropertyChanged("PercentStopParamVisibility");
                }
            }
        }

        private Visibility donchianStopParamVisibility;
        /// <summary>
        /// Input for the Donchian parameter, shared by both StopType.FixDonchian and
        /// StopType.Donchian.
        /// </summary>
        public Visibility DonchianStopParamVisibility
        {
            get { return this.donchianStopParamVisibility; }
            set
            {
                if (this.donchianStopParamVisibility != value)
                {
                    this.donchianStopParamVisibility = value;
                    this.OnPropertyChanged("DonchianStopParamVisibility");
                }
            }
        }

        private Visibility superTrendStopParamVisibility;
        /// <summary>
        /// First SuperTrend input, shown under the first header together with the second input
        /// controlled by SuperTrendStopParam2Visibility.
        /// </summary>
        public Visibility SuperTrendStopParamVisibility
        {
            get { return this.superTrendStopParamVisibility; }
            set
            {
                if (this.superTrendStopParamVisibility != value)
                {
                    this.superTrendStopParamVisibility = value;
                    this.OnPropertyChanged("SuperTrendStopParamVisibility");
                }
            }
        }

        private Visibility parameter2HeaderVisibilty;
        /// <summary>
        /// Second-column caption, made visible only for SuperTrendStop and TrailingStop.
        /// </summary>
        public Visibility Parameter2HeaderVisibilty
        {
            get { return this.parameter2HeaderVisibilty; }
            set
            {
                if (this.parameter2HeaderVisibilty != value)
                {
                    this.parameter2HeaderVisibilty = value;
                    this.OnPropertyChanged("Parameter2HeaderVisibilty");
                }
            }
        }

        private string parameter2HeaderText;
        /// <summary>
        /// The trailing stop case sets this to an empty string, so the second column keeps a
        /// visible header slot with no wording.
        /// </summary>
        public string Parameter2HeaderText
        {
            get { return this.parameter2HeaderText; }
            set
            {
                if (this.parameter2HeaderText != value)
                {
                    this.parameter2HeaderText = value;
                    this.OnPropertyChanged("Parameter2HeaderText");
                }
            }
        }

        private Visibility superTrendStopParam2Visibility;
        /// <summary>
        /// Second SuperTrend input, paired with the second header and shown only for
        /// SuperTrendStop.
        /// </summary>
        public Visibility SuperTrendStopParam2Visibility
        {
            get { return this.superTrendStopParam2Visibility; }
            set
            {
                if (this.superTrendStopParam2Visibility != value)
                {
                    this.superTrendStopParam2Visibility = value;
                    this.OnPropertyChanged("SuperTrendStopParam2Visibility");
                }
            }
        }

        private Visibility candleLifeHeaderVisibility;
        /// <summary>
        /// This candle-life header and the field in the next property appear together, and only for
        /// FixStop, PercentStop and FixDonchian.
        /// </summary>
        public Visibility CandleLifeHeaderVisibility
        {
            get { return this.candleLifeHeaderVisibility; }
            set
            {
                if (this.candleLifeHeaderVisibility != value)
                {
                    this.candleLifeHeaderVisibility = value;
                    this.OnPropertyChanged("CandleLifeHeaderVisibility");
                }
            }
        }

        private Visibility candleLifeVisibility;
        public Visibility CandleLifeVisibility
        {
            get { return this.candleLifeVisibility; }
            set
            {
                if (this.candleLifeVisibility != value)
                {
                    this.candleLifeVisibility = value;
                    this.OnPropertyChanged("CandleLifeVisibility");
                }
            }
        }

        private Visibility changeHeaderVisibility;
        /// <summary>
        /// The change header and its checkbox (next property) are shown for the same three stop
        /// types as the candle-life rows.
        /// </summary>
        public Visibility ChangeHeaderVisibility
        {
            get { return this.changeHeaderVisibility; }
            set
            {
                if (this.changeHeaderVisibility != value)
                {
                    this.changeHeaderVisibility = value;
                    this.OnPropertyChanged("ChangeHeaderVisibility");
                }
            }
        }

        private Visibility changeCheckVisibility;
        public Visibility ChangeCheckVisibility
        {
            get { return this.changeCheckVisibility; }
            set
            {
                if (this.changeCheckVisibility != value)
                {
                    this.changeCheckVisibility = value;
                    this.OnPropertyChanged("ChangeCheckVisibility");
                }
            }
        }

        private Visibility trailingStopCangleLifeHeaderVisibility;
        /// <summary>
        /// The trailing candle-life header and its field (next property) are also limited to
        /// FixStop, PercentStop and FixDonchian.
        /// </summary>
        public Visibility TrailingStopCangleLifeHeaderVisibility
        {
            get { return this.trailingStopCangleLifeHeaderVisibility; }
            set
            {
                if (this.trailingStopCangleLifeHeaderVisibility != value)
                {
                    this.trailingStopCangleLifeHeaderVisibility = value;
                    this.OnPropertyChanged("TrailingStopCangleLifeHeaderVisibility");
                }
            }
        }

        private Visibility trailingStopCangleLifeVisibility;
        public Visibility TrailingStopCangleLifeVisibility
        {
            get { return this.trailingStopCangleLifeVisibility; }
            set
            {
                if (this.trailingStopCangleLifeVisibility != value)
                {
                    this.trailingStopCangleLifeVisibility = value;
                    this.OnPropertyChanged("TrailingStopCangleLifeVisibility");
                }
            }
        }

        private Visibility trailingStopPercentCheckBoxVisibility;
        /// <summary>
        /// Checkbox that switches between the absolute and percentage trailing stop, visible only
        /// for TrailingStop.
        /// </summary>
        public Visibility TrailingStopPercentCheckBoxVisibility
        {
            get { return this.trailingStopPercentCheckBoxVisibility; }
            set
            {
                if (this.trailingStopPercentCheckBoxVisibility != value)
                {
                    this.trailingStopPercentCheckBoxVisibility = value;
                    this.OnPropertyChanged("TrailingStopPercentCheckBoxVisibility");
                }
            }
        }

        private Visibility trailingStopParamVisibility;
        /// <summary>
        /// Absolute trailing stop input, shown for TrailingStop when isTrailingStopPercent is
        /// false.
        /// </summary>
        public Visibility TrailingStopParamVisibility
        {
            get { return this.trailingStopParamVisibility; }
            set
            {
                if (this.trailingStopParamVisibility != value)
                {
                    this.trailingStopParamVisibility = value;
                    this.OnPropertyChanged("TrailingStopParamVisibility");
                }
            }
        }

        private Visibility trailingStopPercentParamVisibility;
        /// <summary>
        /// Percentage trailing stop input, shown for TrailingStop when isTrailingStopPercent is
        /// true.
        /// </summary>
        public Visibility TrailingStopPercentParamVisibility
        {
            get { return this.trailingStopPercentParamVisibility; }
            set
            {
                if (this.trailingStopPercentParamVisibility != value)
                {
                    this.trailingStopPercentParamVisibility = value;
                    this.OnPropertyChanged("TrailingStopPercentParamVisibility");
                }
            }
        }

        /// <summary>
        /// The backing fields start at the enum default, Visibility.Visible, so each one must be
        /// collapsed here explicitly, leaving only the first header visible. Going through the
        /// properties raises events, but a new instance has no subscribers yet.
        /// </summary>
        public StopHelper()
        {
            this.Parameter1HeaderVisibilty = Visibility.Visible;
            this.FixStopParamVisibility = Visibility.Collapsed;
            this.PercentStopParamVisibility = Visibility.Collapsed;
            this.DonchianStopParamVisibility = Visibility.Collapsed;
            this.SuperTrendStopParamVisibility = Visibility.Collapsed;
            this.TrailingStopParamVisibility = Visibility.Collapsed;
            this.TrailingStopPercentParamVisibility = Visibility.Collapsed;
            this.Parameter2HeaderVisibilty = Visibility.Collapsed;
            this.SuperTrendStopParam2Visibility = Visibility.Collapsed;
            this.TrailingStopPercentCheckBoxVisibility = Visibility.Collapsed;
            this.CandleLifeVisibility = Visibility.Collapsed;
            this.CandleLifeHeaderVisibility = Visibility.Collapsed;
            this.ChangeHeaderVisibility = Visibility.Collapsed;
            this.ChangeCheckVisibility = Visibility.Collapsed;
            this.TrailingStopCangleLifeHeaderVisibility = Visibility.Collapsed;
            this.TrailingStopCangleLifeVisibility = Visibility.Collapsed;

            // Default captions. FixStop uses the first one unchanged, and the second remains in
            // place for every type that does not override it.
            Parameter1HeaderText = "Érték";
            Parameter2HeaderText = "Paraméter";
        }

        /// <summary>
        /// Builds a new layout for stopType; isTrailingStopPercent is read only in the TrailingStop
        /// branch. Example: TrailingStop with true shows the percent trailing input, the mode
        /// checkbox and an empty second header, and relabels the first header. With false, the
        /// absolute input shows instead and the first caption keeps its default.
        /// </summary>
        public static StopHelper GetStopHelper(StopType stopType, bool isTrailingStopPercent)
        {
            StopHelper sh = new StopHelper();

            switch (stopType)
            {
                // Without a stop there is no parameter, so even the first header is hidden and all
                // fields stay collapsed.
                case StopType.Lack:
                    sh.Parameter1HeaderVisibilty = Visibility.Collapsed;
                    break;
                // FixStop, PercentStop and FixDonchian share the same extra rows: candle life, the
                // change checkbox and trailing candle life. They differ only in which parameter
                // input is shown and in the first caption.
                case StopType.FixStop:
                    sh.FixStopParamVisibility = Visibility.Visible;
                    sh.CandleLifeVisibility = Visibility.Visible;
                    sh.CandleLifeHeaderVisibility = Visibility.Visible;
                    sh.ChangeHeaderVisibility = Visibility.Visible;
                    sh.ChangeCheckVisibility = Visibility.Visible;
                    sh.TrailingStopCangleLifeHeaderVisibility = Visibility.Visible;
                    sh.TrailingStopCangleLifeVisibility = Visibility.Visible;
                    break;
                case StopType.PercentStop:
                    sh.PercentStopParamVisibility = Visibility.Visible;
                    sh.CandleLifeVisibility = Visibility.Visible;
                    sh.CandleLifeHeaderVisibility = Visibility.Visible;
                    sh.ChangeHeaderVisibility = Visibility.Visible;
                    sh.ChangeCheckVisibility = Visibility.Visible;
                    sh.TrailingStopCangleLifeHeaderVisibility = Visibility.Visible;
                    sh.TrailingStopCangleLifeVisibility = Visibility.Visible;

                    sh.Parameter1HeaderText = "%-os érték";
                    break;
                case StopType.FixDonchian:
                    sh.DonchianStopParamVisibility = Visibility.Visible;
                    sh.CandleLifeVisibility = Visibility.Visible;
                    sh.CandleLifeHeaderVisibility = Visibility.Visible;
                    sh.ChangeHeaderVisibility = Visibility.Visible;
                    sh.ChangeCheckVisibility = Visibility.Visible;
                    sh.TrailingStopCangleLifeHeaderVisibility = Visibility.Visible;
                    sh.TrailingStopCangleLifeVisibility = Visibility.Visible;
                    sh.Parameter1HeaderText = "Paraméter";
                    break;
                // Unlike FixDonchian, plain Donchian shows only its parameter input, with no
                // candle-life or change rows.
                case StopType.Donchian:
                    sh.DonchianStopParamVisibility = Visibility.Visible;
                    sh.Parameter1HeaderText = "Paraméter";
                    break;
                // Apart from TrailingStop, this is the only stop type with two parameter columns,
                // and each column gets its own caption.
                case StopType.SuperTrendStop:
                    sh.SuperTrendStopParamVisibility = Visibility.Visible;
                    sh.Parameter2HeaderVisibilty = Visibility.Visible;
                    sh.SuperTrendStopParam2Visibility = Visibility.Visible;
                    sh.Parameter1HeaderText = "ATR hányszorosa";
                    sh.Parameter2HeaderText = "Periódus";
                    break;
                case StopType.TrailingStop:
                    if (isTrailingStopPercent)
                    {
                        sh.TrailingStopPercentParamVisibility = Visibility.Visible;
                        sh.Parameter1HeaderText = "%-os érték";
                    }
                    else
                    {
                        sh.TrailingStopParamVisibility = Visibility.Visible;
                    }
                    sh.TrailingStopPercentCheckBoxVisibility = Visibility.Visible;
                    sh.Parameter2HeaderVisibilty = Visibility.Visible;
                    sh.Parameter2HeaderText = string.Empty;
                    break;
                // Any other value returns the constructor's base layout unchanged: the first
                // header is visible with its default caption and every field is collapsed.
                default:
                    break;
            }

            return sh;
        }


        /// <summary>
        /// The setters pass string literals here, and each literal must match its property name
        /// exactly or bindings to that property will not refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
