/*
 * Base for moving-average strategy indicators. It adds an MVAType setting of type MVASource, Close
 * by default, next to the inherited Period. Its adapter overrides copy both values to and from
 * Adapter.
 */
using System.Windows;
using Markers.Base;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting.Core.Trading.StrategyIndicators
{
    public abstract class StrategyBaseMA : StrategyIndicator
    {
        public static readonly DependencyProperty MVATypeProperty = DependencyProperty.Register("MVAType", typeof(MVASource), typeof(StrategyBaseMA), new UIPropertyMetadata(MVASource.Close, OnPropertyChanged));
        public MVASource MVAType
        {
            get { return (MVASource)GetValue(MVATypeProperty); }
            set { SetValue(MVATypeProperty, value); }
        }

        protected StrategyBaseMA(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
        }

        /// <summary>
        /// Subclasses inherit this pair, so Period and MVAType both go to Adapter and come back in
        /// RestoreFromAdapter.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.Period = Period;
            Adapter.MVAType = MVAType;
        }

        public override void RestoreFromAdapter()
        {
            Period = Adapter.Period;
            MVAType = Adapter.MVAType;
        }
    }
}
