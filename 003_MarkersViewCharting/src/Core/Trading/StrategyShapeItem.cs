/*
 * Tests one bar of an ordered stock data collection, by index, against a two-stage condition.
 * First it compares a chosen price of one earlier bar with a chosen price of another earlier bar,
 * using the inherited RelationType. If that passes, it finds where a third bar's open and close
 * sit within that bar's high–low range, as a percentage, and checks each against its own threshold
 * and relation. Every setting raises a property-change notification through the inherited
 * OnPropertyChanged. For persistence, UpdateAdapter copies the settings into the nested
 * PersistencyAdapter, and RestoreFromAdapter copies them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Markers.Compatibility.Charting;
using Markers.Base.Enums;
using Markers.Base;
using Markers.Persistency;

namespace Markers.View.Charting.Core.Trading
{
    public class StrategyShapeItem : StrategyItem, IPersistencyAdapterProvider<StrategyShapeItem.PersistencyAdapter>
    {
        /// <summary>
        /// Selects which price of the bar at id - PrevData is the left-hand side of the first
        /// comparison. Like every setter here, it raises a notification only when the value
        /// actually changes.
        /// </summary>
        private ComparativePriceType priceType;
        public ComparativePriceType PriceType
        {
            get
            {
                return priceType;
            }
            set
            {
                if (priceType != value)
                {
                    priceType = value;
                    OnPropertyChanged("PriceType");
                }
            }
        }

        /// <summary>
        /// How many bars before id the left-hand bar lies. A value of 0 means the bar at id itself.
        /// </summary>
        private int prevData;
        public int PrevData
        {
            get
            {
                return prevData;
            }
            set
            {
                if (prevData != value)
                {
                    prevData = value;
                    OnPropertyChanged("PrevData");
                }
            }
        }


        /// <summary>
        /// Selects which price of the bar at id - ComparativePrevData is the right-hand side of the
        /// first comparison.
        /// </summary>
        private ComparativePriceType comparativePriceType;
        public ComparativePriceType ComparativePriceType
        {
            get
            {
                return comparativePriceType;
            }
            set
            {
                if (comparativePriceType != value)
                {
                    comparativePriceType = value;
                    OnPropertyChanged("ComparativePriceType");
                }
            }
        }

        /// <summary>
        /// How many bars before id the right-hand bar lies.
        /// </summary>
        private int comparativePrevData;
        public int ComparativePrevData
        {
            get
            {
                return comparativePrevData;
            }
            set
            {
                if (comparativePrevData != value)
                {
                    comparativePrevData = value;
                    OnPropertyChanged("ComparativePrevData");
                }
            }
        }


        /// <summary>
        /// Threshold for the open's position within the measured bar's range, where 0 is the low
        /// and 100 is the high.
        /// </summary>
        private int percentOpen;
        public int PercentOpen
        {
            get
            {
                return percentOpen;
            }
            set
            {
                if (percentOpen != value)
                {
                    percentOpen = value;
                    OnPropertyChanged("PercentOpen");
                }
            }
        }

        /// <summary>
        /// Threshold for the close's position within the measured bar's range, on the same 0–100
        /// scale as PercentOpen.
        /// </summary>
        private int percentClose;
        public int PercentClose
        {
            get
            {
                return percentClose;
            }
            set
            {
                if (percentClose != value)
                {
                    percentClose = value;
                    OnPropertyChanged("PercentClose");
                }
            }
        }

        /// <summary>
        /// How many bars before id the bar lies whose range is measured for the percentage checks.
        /// </summary>
        private int percentPrevData;
        public int PercentPrevData
        {
            get
            {
                return percentPrevData;
            }
            set
            {
                if (percentPrevData != value)
                {
                    percentPrevData = value;
                    OnPropertyChanged("PercentPrevData");
                }
            }
        }

        /// <summary>
        /// Stored as a plain int, so it persists through the adapter. PercentOpenRelationType reads
        /// it as a RelationType.
        /// </summary>
        public int PercentOpenRelationTypeID
        {
            get { return percentOpenRelationTypeID; }
            set
            {
                if (percentOpenRelationTypeID != value)
                {
                    percentOpenRelationTypeID = value;
                    OnPropertyChanged("PercentOpenRelationTypeID");
                }
            }
        }

        /// <summary>
        /// The cast is not checked. An ID that matches none of the five relations tested in
        /// GetComparativeStatus leaves resultOpen false, so the whole condition fails.
        /// </summary>
        public RelationType PercentOpenRelationType
        {
            get
            {
                return (RelationType)PercentOpenRelationTypeID;
            }
        }

        public int PercentCloseRelationTypeID
        {
            get { return percentCloseRelationTypeID; }
            set
            {
                if (percentCloseRelationTypeID != value)
                {
                    percentCloseRelationTypeID = value;
                    OnPropertyChanged("PercentCloseRelationTypeID");
                }
            }
        }

        /// <summary>
        /// Same unchecked cast as PercentOpenRelationType, applied to the close threshold.
        /// </summary>
        public RelationType PercentCloseRelationType
        {
            get
            {
                return (RelationType)PercentCloseRelationTypeID;
            }
        }

        /// <summary>
        /// Filled by the constructor with only those ComparativePriceType values whose numeric
        /// value is no greater than Open's.
        /// </summary>
        public List<ComparativePriceType> PriceTypes
        {
            get;
            set;
        }

        /// <summary>
        /// The serialized form of this item. It holds current values only after UpdateAdapter has
        /// run.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor sets defaults: Open for both price selectors and 0 for both percent
        /// relation IDs. The ID fields already start at 0, so those two assignments raise no
        /// notification.
        /// </summary>
        public StrategyShapeItem(OrderedStockDataCollection itemSource)
            : base(itemSource)
        {
            Adapter = new PersistencyAdapter();

            // Every enum value is listed, then filtered by numeric value. Members ordered after
            // Open are therefore left out of PriceTypes.
            var types = Enum.GetValues(typeof(ComparativePriceType)).Cast<ComparativePriceType>().ToList();
            PriceTypes = new List<ComparativePriceType>(
                types.Where((pt) =>
                {
                    return (int)pt <= (int)ComparativePriceType.Open;
                })
                );
            PriceType = ComparativePriceType.Open;
            ComparativePriceType = ComparativePriceType.Open;

            PercentOpenRelationTypeID = 0;
            PercentCloseRelationTypeID = 0;
        }

        private int percentOpenRelationTypeID;
        private int percentCloseRelationTypeID;

        /// <summary>
        /// Returns true only when the price comparison, the open-percentage check and the
        /// close-percentage check all pass. All three bars are read relative to id.
        /// </summary>
        public override bool GetComparativeStatus(int id)
        {
            decimal thisPrice = 0;
            decimal comparedPrice = 0;

            // This rejects any offset that would reach before the first bar. For example, id 2
            // with PrevData 3 gives -1, so the method returns false. The upper end of id is not
            // checked here.
            if (id - PrevData < 0 || id - ComparativePrevData < 0 || id - PercentPrevData < 0)
            {
                return false;
            }
            
            // If PriceType matches none of the four cases, thisPrice stays 0.
            StockDataItem di = ItemSource[id - PrevData];
            switch (PriceType)
            {
                case ComparativePriceType.Close:
                    thisPrice = di.Close;
                    break;
                case ComparativePriceType.Open:
                    thisPrice = di.Open;
                    break;
                case ComparativePriceType.High:
                    thisPrice = di.High;
                    break;
                case ComparativePriceType.Low:
                    thisPrice = di.Low;
                    break;
            }
            // If ComparativePriceType matches none of the four cases, comparedPrice stays 0.
            di = ItemSource[id - ComparativePrevData];
            switch (ComparativePriceType)
            {
                case ComparativePriceType.Close:
                    comparedPrice = di.Close;
                    break;
                case ComparativePriceType.Open:
                    comparedPrice = di.Open;
                    break;
                case ComparativePriceType.High:
                    comparedPrice = di.High;
                    break;
                case ComparativePriceType.Low:
                    comparedPrice = di.Low;
                    break;
            }

            // If the inherited RelationType is none of the five handled values, result stays false
            // and the method returns false.
            bool result = false;
            if (RelationType == RelationType.Smaller)
            {
                result = thisPrice < comparedPrice;
            }
            else if (RelationType == RelationType.Bigger)
            {
                result = thisPrice > comparedPrice;
            }
            else if (RelationType == RelationType.Equal)
            {
                result = thisPrice == comparedPrice;
            }
            else if (RelationType == RelationType.SmallerEqual)
            {
                result = thisPrice <= comparedPrice;
            }
            else if (RelationType == RelationType.BiggerEqual)
            {
                result = thisPrice >= comparedPrice;
            }

            // Returning here skips the percentage work when the price comparison already fails.
            if (!result)
            {
                return false;
            }

            di = ItemSource[id - PercentPrevData];

            decimal percent = 0;
            // A bar whose high equals its low has zero range. Both percentages then stay 0 rather
            // than dividing by zero. For example, high = low = 10 gives 0 for both the open and
            // the close.
            decimal diff = di.High - di.Low;
            if (diff != decimal.Zero)
            {
                // The division is decimal, not integer. For example, Low 10, High 20 and Open 15
                // give (15 - 10) * 100 / 10 = 50.
                percent = (di.Open - di.Low) * 100 / diff;
            }

            bool resultOpen = false;
            if (PercentOpenRelationType == RelationType.Smaller)
            {
                resultOpen = percent < PercentOpen;
            }
            else if (PercentOpenRelationType == RelationType.Bigger)
            {
                resultOpen = percent > PercentOpen;
            }
            else if (PercentOpenRelationType == RelationType.Equal)
            {
                resultOpen = percent == PercentOpen;
            }
            else if (PercentOpenRelationType == RelationType.SmallerEqual)
            {
                resultOpen = percent <= PercentOpen;
            }
            else if (PercentOpenRelationType == RelationType.BiggerEqual)
            {
                resultOpen = percent >= PercentOpen;
            }

            // The percent variable is reused for the close. With zero range it keeps the 0 from
            // above. For example, Close 18 on the 10–20 bar gives 80.
            if (diff != decimal.Zero)
            {
                percent = (di.Close - di.Low) * 100 / diff;
            }
            
            bool resultClose = false;
            if (PercentCloseRelationType == RelationType.Smaller)
            {
                resultClose = percent < PercentClose;
            }
            else if (PercentCloseRelationType == RelationType.Bigger)
            {
                resultClose = percent > PercentClose;
            }
            else if (PercentCloseRelationType == RelationType.Equal)
            {
                resultClose = percent == PercentClose;
            }
            else if (PercentCloseRelationType == RelationType.SmallerEqual)
            {
                resultClose = percent <= PercentClose;
            }
            else if (PercentCloseRelationType == RelationType.BiggerEqual)
            {
                resultClose = percent >= PercentClose;
            }


            // result is always true at this point, so the outcome depends on resultOpen and
            // resultClose.
            if (result && resultOpen && resultClose)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies all eleven settings, including the inherited RelationTypeID and GroupNumber, into
        /// Adapter. Call it before Adapter is serialized, or stale values are written.
        /// </summary>
        public override void UpdateAdapter()
        {
            Adapter.ComparativePrevData = ComparativePrevData;
            Adapter.ComparativePriceType = ComparativePriceType;
            Adapter.PercentOpen = PercentOpen;
            Adapter.PercentClose = PercentClose;
            Adapter.PercentPrevData = PercentPrevData;
            Adapter.PercentOpenRelationTypeID = PercentOpenRelationTypeID;
            Adapter.PercentCloseRelationTypeID = PercentCloseRelationTypeID;
            Adapter.PrevData = PrevData;
            Adapter.PriceType = PriceType;
            Adapter.RelationTypeID = RelationTypeID;
            Adapter.GroupNumber = GroupNumber;
        }

        /// <summary>
        /// The reverse of UpdateAdapter. Each assignment goes through a setter, so a notification
        /// fires for every value that differs from the current one.
        /// </summary>
        public override void RestoreFromAdapter()
        {
            ComparativePrevData = Adapter.ComparativePrevData;
            ComparativePriceType = Adapter.ComparativePriceType;
            PercentOpen = Adapter.PercentOpen;
            PercentClose = Adapter.PercentClose;
            PercentPrevData = Adapter.PercentPrevData;
            PercentOpenRelationTypeID = Adapter.PercentOpenRelationTypeID;
            PercentCloseRelationTypeID = Adapter.PercentCloseRelationTypeID;
            PrevData = Adapter.PrevData;
            PriceType = Adapter.PriceType;
            RelationTypeID = Adapter.RelationTypeID;
            GroupNumber = Adapter.GroupNumber;
        }


        /// <summary>
        /// The XML type name is set to StrategyShapeItem, so serialized data carries the outer
        /// class's name instead of PersistencyAdapter.
        /// </summary>
        [System.Xml.Serialization.XmlTypeAttribute(TypeName = "StrategyShapeItem")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public ComparativePriceType PriceType
            {
                get;
                set;
            }

            [SerializationTarget]
            public int PrevData
            {
                get;
                set;
            }

            [SerializationTarget]
            public ComparativePriceType ComparativePriceType
            {
                get;
                set;
            }

            [SerializationTarget]
            public int ComparativePrevData
            {
                get;
                set;
            }

            [SerializationTarget]
            public int PercentOpen
            {
                get;
                set;
            }

            [SerializationTarget]
            public int PercentClose
            {
                get;
                set;
            }

            [SerializationTarget]
            public int PercentPrevData
            {
                get;
                set;
            }

            [SerializationTarget]
            public int RelationTypeID
            {
                get;
                set;
            }

            [SerializationTarget]
            public int PercentOpenRelationTypeID
            {
                get;
                set;
            }

            [SerializationTarget]
            public int PercentCloseRelationTypeID
            {
                get;
                set;
            }

            [SerializationTarget]
            public int GroupNumber
            {
                get;
                set;
            }

            /// <summary>
            /// Builds a new adapter holding the same eleven values as source. A null source throws
            /// a NullReferenceException. Any field added to the adapter must also be added here, as
            /// well as to UpdateAdapter and RestoreFromAdapter.
            /// </summary>
            public static PersistencyAdapter Copy(PersistencyAdapter source)
            {
                return new PersistencyAdapter()
                {
                    ComparativePrevData = source.ComparativePrevData,
                    ComparativePriceType = source.ComparativePriceType,
                    PercentOpen = source.PercentOpen,
                    PercentClose = source.PercentClose,
                    PercentPrevData = source.PercentPrevData,
                    PercentOpenRelationTypeID = source.PercentOpenRelationTypeID,
                    PercentCloseRelationTypeID = source.PercentCloseRelationTypeID,
                    PrevData = source.PrevData,
                    PriceType = source.PriceType,
                    RelationTypeID = source.RelationTypeID,
                    GroupNumber=source.GroupNumber
                };
            }
        }
    }
}
