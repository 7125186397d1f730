/*
 * Provides the abstract base for chart indicators that hold a Period dependency property, a source
 * data collection and a serializable adapter. Period changes go through the WPF property system,
 * whose change callback re-raises each change as a PropertyChanged event named after the property.
 * The adapter is a separate snapshot created in the constructor. UpdateAdapter must run before
 * saving so the adapter holds the current Period, and RestoreFromAdapter must run after loading to
 * push the stored value back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Indicators;

namespace Markers.View.Charting.Core.Trading
{
    /// <summary>
    /// Represents a new instance of a <see cref="DependencyObject"/> that provides base functionality to derived indicators.
    /// </summary>
    public abstract class StrategyIndicator : DependencyObject, IPersistencyAdapterProvider<StrategyIndicator.PersistencyAdapter>
    {
        /// <summary>
        /// Raised from the dependency property change callback with the registered property name,
        /// so a Period change arrives as "Period".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public decimal Period
        {
            get { return (decimal)GetValue(PeriodProperty); }
            set { SetValue(PeriodProperty, value); }
        }

        /// <summary>Bubbles the DependencyPropertyChanged event of the indicator up as a standard <see cref="PropertyChanged"/> event.</summary>
        protected static void OnPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) { (source as StrategyIndicator).OnPropertyChanged(e.Property.Name); }

        private void OnPropertyChanged(string propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

        public OrderedStockDataCollection ItemsSource { get; private set; }

        protected internal List<IndicatorData> Values = new List<IndicatorData>();

        protected StrategyIndicator(OrderedStockDataCollection itemSource)
        {
            Adapter = new PersistencyAdapter();
            ItemsSource = itemSource;
        }

        /// <summary>
        /// Derived indicators recompute their output here; callers that pass no argument get
        /// isHistoricalUpdate set to true.
        /// </summary>
        public abstract void Update(bool isHistoricalUpdate = true);

        /// <summary>
        /// Default is 0m; WPF invokes the callback only when the stored value actually changes, so
        /// assigning the current value again raises no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty PeriodProperty
            = DependencyProperty.Register("Period",
                typeof(decimal),
                typeof(StrategyIndicator),
                new UIPropertyMetadata(0m, OnPropertyChanged));

        [Markers.Persistency.SerializationTarget()]
        public PersistencyAdapter Adapter { get; set; }

        public virtual void UpdateAdapter()
        {
            // The base version copies only Period; the adapter's other fields keep whatever values
            // they already hold.
            Adapter.Period = Period;
        }

        public virtual void RestoreFromAdapter()
        {
            // Assigning through the property goes through SetValue, so restoring a different value
            // also raises PropertyChanged.
            Period = Adapter.Period;
        }

        [XmlType(TypeName = "StrategyIndicator")]
        public class PersistencyAdapter : Persistency.PersistencyAdapter
        {
            [SerializationTarget()]
            public decimal Period { get; set; }

            [SerializationTarget()]
            public decimal Period2 { get; set; }

            [SerializationTarget()]
            public decimal Period3 { get; set; }

            [SerializationTarget()]
            public ATRType ATRType { get; set; }

            [SerializationTarget()]
            public MVASource MVAType { get; set; }

            [SerializationTarget()]
            public MAType MACDType { get; set; }

            [SerializationTarget()]
            public StochasticType StochasticType { get; set; }

            public static PersistencyAdapter Copy(PersistencyAdapter source)
            {
                // Copies all seven fields into a fresh adapter, so the result shares no instance
                // with the source; source must not be null.
                return new PersistencyAdapter
                {
                    Period = source.Period,
                    Period2 = source.Period2,
                    Period3 = source.Period3,
                    ATRType = source.ATRType,
                    MVAType = source.MVAType,
                    MACDType = source.MACDType,
                    StochasticType = source.StochasticType
                };
            }
        }
    }
}
