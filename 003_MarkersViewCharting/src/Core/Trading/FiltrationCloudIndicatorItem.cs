/*
 * Defines one filter condition: an indicator chosen by type and computed over the shared
 * ItemSource, with an open range (LowValue, HighValue) and a group number. GetComparativeStatus
 * reports whether the indicator's chosen data value at a bar index lies strictly inside that
 * range. Setting StrategyIndicatorType drives a chain of updates: it picks a visibility helper,
 * creates a new indicator and its data-value index through StrategyIndicatorItem.CreateIndicator,
 * and assigning Indicator then fills the sub-type list and default sub-type. Changes raised by the
 * indicator are re-raised as this object's PropertyChanged. UpdateAdapter and RestoreFromAdapter
 * copy state to and from the nested PersistencyAdapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Markers.View.Charting.Core.Trading.StrategyIndicators;
using Markers.Persistency;
using Markers.Base;
using Markers.Base.Enums;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting.Core.Trading
{
    public class FiltrationCloudIndicatorItem : INotifyPropertyChanged, IPersistencyAdapterProvider<FiltrationCloudIndicatorItem.PersistencyAdapter>
    {
        public OrderedStockDataCollection ItemSource { get; set; }
        /// <summary>
        /// Filled by the constructor from every StrategyIndicatorType value except Unknown, in the
        /// enum's declaration order.
        /// </summary>
        public List<StrategyIndicatorType> StrategyIndicatorTypes { get; set; }

        private int groupNumber;
        public int GroupNumber
        {
            get { return groupNumber; }
            set
            {
                if (groupNumber != value)
                {
                    groupNumber = value;
                    OnPropertyChanged("GroupNumber");
                }
            }
        }

        /// <summary>
        /// The bounds are exclusive and both start at 0, so with the defaults no value can pass: 0
        /// &lt; v &lt; 0 never holds.
        /// </summary>
        private decimal lowValue;
        public decimal LowValue
        {
            get { return lowValue; }
            set
            {
                if (lowValue != value)
                {
                    lowValue = value;
                    OnPropertyChanged("LowValue");
                }
            }
        }

        private decimal highValue;
        public decimal HighValue
        {
            get { return highValue; }
            set
            {
                if (highValue != value)
                {
                    highValue = value;
                    OnPropertyChanged("HighValue");
                }
            }
        }

        private StrategyIndicator indicator;
        public StrategyIndicator Indicator
        {
            get { return indicator; }
            set
            {
                if (indicator != value)
                {
                    indicator = value;

                    OnPropertyChanged("Indicator");

                    // A null indicator (for example, one not produced by CreateIndicator) skips
                    // the sub-type setup and the subscription.
                    if (indicator != null)
                    {
                        IndicatorSubTypes = StrategyIndicatorItem.PopulateSubTypeList(indicator);
                        // Moving-average indicators default to the Weighted sub-type; every other
                        // indicator defaults to 0.
                        IndicatorSelectedSubTypeID = indicator is StrategyBaseMA ? (int)MAType.Weighted : 0;
                        // The IndicatorSelectedSubTypeID setter applies the sub-type only when the
                        // id changes. This explicit call applies it even when the id already had
                        // the default value.
                        StrategyIndicatorItem.SetSubType(indicator, IndicatorSelectedSubTypeID);

                        Indicator.PropertyChanged += Indicator_PropertyChanged;
                    }
                }
            }
        }

        private StrategyIndicatorType strategyIndicatorType = StrategyIndicatorType.Unknown;
        public StrategyIndicatorType StrategyIndicatorType
        {
            get { return strategyIndicatorType; }
            set
            {
                if (strategyIndicatorType != value)
                {
                    strategyIndicatorType = value;

                    OnPropertyChanged("StrategyIndicatorType");

                    IndicatorHelper = StrategyIndicatorVisibilityHelper.GetStrategyIndicatorVisibility(strategyIndicatorType);

                    // Resetting to -1 makes the following default assignment in the Indicator
                    // setter count as a change. Because Indicator is still the previous one at
                    // this point, the setter passes -1 to SetSubType with that indicator (null on
                    // the constructor's first pass).
                    IndicatorSelectedSubTypeID = -1;
                    StrategyIndicator tmpIndicator;
                    // The indicator comes back through the out parameter. The return value is the
                    // column index that GetComparativeStatus reads from each row of
                    // Indicator.Values.
                    IndicatorDataValueID = StrategyIndicatorItem.CreateIndicator(strategyIndicatorType, ItemSource, out tmpIndicator);
                    Indicator = tmpIndicator;
                }
            }
        }

        /// <summary>
        /// Raises no notification; it changes only alongside StrategyIndicatorType.
        /// </summary>
        public int IndicatorDataValueID { get; set; }

        private StrategyIndicatorVisibilityHelper indicatorHelper;
        public StrategyIndicatorVisibilityHelper IndicatorHelper
        {
            get { return indicatorHelper; }
            set
            {
                if (indicatorHelper != value)
                {
                    indicatorHelper = value;
                    OnPropertyChanged("IndicatorHelper");
                }
            }
        }

        private Array indicatorSubTypes;
        public Array IndicatorSubTypes
        {
            get { return indicatorSubTypes; }
            set
            {
                if (indicatorSubTypes != value)
                {
                    indicatorSubTypes = value;
                    OnPropertyChanged("IndicatorSubTypes");
                }
            }
        }

        private int indicatorSelectedSubTypeID;
        public int IndicatorSelectedSubTypeID
        {
            get { return indicatorSelectedSubTypeID; }
            set 
            { 
                if (indicatorSelectedSubTypeID != value)
                {
                    indicatorSelectedSubTypeID = value;
                    OnPropertyChanged("IndicatorSelectedSubTypeID");
                    // Applies to whichever indicator is current at the moment of the change.
                    StrategyIndicatorItem.SetSubType(Indicator, IndicatorSelectedSubTypeID);
                }
            }
        }

        public FiltrationCloudIndicatorItem(OrderedStockDataCollection itemSource)
        {
            Adapter = new PersistencyAdapter();
            // Must be set before the StrategyIndicatorType assignment below, because that
            // assignment passes ItemSource to CreateIndicator.
            ItemSource = itemSource;
            StrategyIndicatorTypes = new List<StrategyIndicatorType>(Enum.GetValues(typeof(StrategyIndicatorType)).Cast<StrategyIndicatorType>());
            StrategyIndicatorTypes.Remove(StrategyIndicatorType.Unknown);

            // The field starts at Unknown, so this assignment counts as a change and creates the
            // first indicator.
            StrategyIndicatorType = StrategyIndicatorType.EMA;
        }

        public void Update(bool isHistoricalUpdate = true)
        {
            Indicator.Update(isHistoricalUpdate);
        }

        /// <summary>
        /// id indexes a row of Indicator.Values. An id at or past the end returns false. A row
        /// whose selected value is empty is compared as 0. With LowValue 20 and HighValue 80, a
        /// value of 50 returns true, while 80 or 20 return false because both bounds are strict.
        /// </summary>
        public bool GetComparativeStatus(int id)
        {
            decimal value = 0;

            if (Indicator.Values.Count > id)
            {
                if (Indicator.Values[id].Values[IndicatorDataValueID].HasValue)
                {
                    value = Indicator.Values[id].Values[IndicatorDataValueID].Value;
                }
            }
            else
            {
                return false;
            }

            if (LowValue < value && value < HighValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forwards the indicator's own event args with this object as sender, so listeners see the
        /// indicator's property names coming from this item.
        /// </summary>
        private void Indicator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #region INotifyProperty

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Persistency

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        public void UpdateAdapter()
        {
            Adapter.GroupNumber = GroupNumber;
            Adapter.LowValue = LowValue;
            Adapter.HighValue = HighValue;

            // The indicator refreshes its own adapter first, so the adapter taken on the next line
            // carries its current state.
            Indicator.UpdateAdapter();
            Adapter.Indicator = Indicator.Adapter;
            
            Adapter.StrategyIndicatorType = StrategyIndicatorType;
            Adapter.IndicatorSelectedSubTypeID = IndicatorSelectedSubTypeID;
        }

        /// <summary>
        /// Group and bounds are always restored. Type, indicator state and sub-type are restored
        /// only when a saved indicator adapter exists; otherwise the current indicator is kept.
        /// </summary>
        public void RestoreFromAdapter()
        {
            GroupNumber = Adapter.GroupNumber;
            LowValue = Adapter.LowValue;
            HighValue = Adapter.HighValue;

            if (Adapter.Indicator != null)
            {
                // Setting the type first recreates the indicator. If the saved type equals the
                // current one, the setter does nothing and the existing indicator is reused.
                this.StrategyIndicatorType = Adapter.StrategyIndicatorType;

                if (Indicator != null)
                {
                    Indicator.Adapter = Adapter.Indicator;
                    Indicator.RestoreFromAdapter();
                }

                // Runs after the indicator restore, because recreating the indicator resets the
                // sub-type to its default.
                IndicatorSelectedSubTypeID = Adapter.IndicatorSelectedSubTypeID;
            }
        }

        /// <summary>
        /// Gives this nested class its own XML type name, separate from other classes also called
        /// PersistencyAdapter.
        /// </summary>
        [System.Xml.Serialization.XmlType("FiltrationCloudIndicatorItem")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public int GroupNumber { get; set; }

            [SerializationTarget]
            public decimal LowValue { get; set; }

            [SerializationTarget]
            public decimal HighValue { get; set; }

            [SerializationTarget]
            public StrategyIndicator.PersistencyAdapter Indicator { get; set; }

            [SerializationTarget]
            public StrategyIndicatorType StrategyIndicatorType { get; set; }

            [SerializationTarget]
            public int IndicatorSelectedSubTypeID { get; set; }

            public static PersistencyAdapter Copy(PersistencyAdapter source)
            {
                return new PersistencyAdapter()
                {
                    GroupNumber = source.GroupNumber,
                    HighValue = source.HighValue,
                    Indicator = StrategyIndicator.PersistencyAdapter.Copy(source.Indicator),
                    IndicatorSelectedSubTypeID = source.IndicatorSelectedSubTypeID,
                    LowValue = source.LowValue,
                    StrategyIndicatorType = source.StrategyIndicatorType
                };
            }
        }

        #endregion
    }
}
