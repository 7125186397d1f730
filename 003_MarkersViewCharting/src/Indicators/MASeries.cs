namespace Markers.View.Charting.Indicators
{
    using Base;
    using Markers.Compatibility.Charting;
    using Extensions;
    using Panels;
    using Persistency;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Series;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using UserControls;

    /// <summary>
    /// Represents a MASeries indicator series
    /// </summary>
    public abstract class MASeries : IndicatorSeries
    {
        /// <summary>
        /// MVASource dependency property.
        /// </summary>
        public static readonly DependencyProperty MVATypeProperty =
            DependencyProperty.Register("MVAType", typeof(MVASource), typeof(MASeries),
                new UIPropertyMetadata(MVASource.Close, OnPropertyChanged));

        /// <summary>
        /// Moving average source.
        /// </summary>
        [Category("Markers Settings")]
        public MVASource MVAType
        {
            get { return (MVASource)GetValue(MVATypeProperty); }
            set { SetValue(MVATypeProperty, value); }
        }

        #region Data serialization support

        /// <summary>
        /// Creates new MASeries instance.
        /// </summary>
        /// <param name="host">Chart panel</param>
        /// <param name="color">StockSeries color</param>
        public MASeries(ChartPanel host, SolidColorBrush color)
            : base(host, color)
        {
            // The adapter is created before the defaults are applied, so UpdateAdapter and
            // RestoreFromAdapter always have an instance to work on.
            Adapter = new PersistencyAdapter();

            InitLineTypes(new SeriesLineType[1]);
            // There are first creation - need to check default settings for changes
            IndicatorDefaultSettings defaultIndicatorSettings =
                DefaultSettings.Instance.IndicatorsDefaultSettings.FirstOrDefault(c => c.Type == this.ToIndicatorType());
            if (defaultIndicatorSettings != null)
            {
                this.BaseLineWidth = defaultIndicatorSettings.BaseLineWidth;
                this.Color = defaultIndicatorSettings.Color;
                this.Period = defaultIndicatorSettings.Period;
                // The source field is applied only together with the other defaults. Without a
                // default entry the property keeps its registered value, Close.
                this.MVAType = defaultIndicatorSettings.MVASource;
            }
        }

        /// <summary>
        /// Updates adapter.
        /// </summary>
        public override void UpdateAdapter()
        {
            // This copies the current settings into the existing adapter instance. CreateAdapter
            // returns a separate new instance instead.
            Adapter.Type = this.ToIndicatorType();
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
            Adapter.Period = Period;
            Adapter.MVAType = MVAType;
        }

        /// <summary>
        /// Serializer target.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter
        {
            get;
            set;
        }

        /// <summary>
        /// Create serializable adapter.
        /// </summary>
        /// <returns>Ready for serialization data.</returns>
        public PersistencyAdapter CreateAdapter()
        {
            return new PersistencyAdapter()
            {
                Type = this.ToIndicatorType(),
                ColorString = Color.Color.ToSerializableString(),
                BaseLineWidth = BaseLineWidth,
                Period = Period,
                MVAType = MVAType
            };
        }

        /// <summary>
        /// Inflates after deserialization.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            // Color is assigned a new brush rather than changing the existing one. Each setter may
            // trigger OnPropertyChanged.
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
            Period = Adapter.Period;
            MVAType = Adapter.MVAType;
        }
        #endregion

        /// <summary>
        /// Serializable container for one indicator series.
        /// </summary>
        [XmlType(TypeName = "MASeriesPersistencyAdapter")]
        public new class PersistencyAdapter : IndicatorSeries.PersistencyAdapter
        {
            /// <summary>
            /// Moving average source.
            /// </summary>
            [SerializationTarget]
            public MVASource MVAType { get; set; }
        }

    }
}
