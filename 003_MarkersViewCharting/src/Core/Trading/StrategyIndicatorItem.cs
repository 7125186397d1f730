/*
 * Defines one strategy condition that compares a value read from a technical indicator against
 * either a second indicator, a price taken from the bar, or a fixed decimal, using the
 * RelationType inherited from StrategyItem. Choosing an indicator type builds the matching
 * indicator over the shared stock data, records which of its output series to read, and resets its
 * sub-type choices, while the indicator's property changes are re-raised from this item. Update
 * recalculates the indicators and GetComparativeStatus evaluates one bar. UpdateAdapter and
 * RestoreFromAdapter move the settings to and from a serializable adapter, which Copy can
 * deep-copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Base.Enums;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Core.Trading.StrategyIndicators;

namespace Markers.View.Charting.Core.Trading
{
  public class StrategyIndicatorItem : StrategyItem, IPersistencyAdapterProvider<StrategyIndicatorItem.PersistencyAdapter>
  {
    /// <summary>
    /// Starts at -1 rather than a real type so that the constructor's assignment of SMA counts as a
    /// change and runs the setter that creates the indicator; the constructor removes the same
    /// value from StrategyIndicatorTypes.
    /// </summary>
    private Markers.Base.Enums.StrategyIndicatorType strategyIndicatorType = (Markers.Base.Enums.StrategyIndicatorType) (-1);
    /// <summary>
    /// Supplies the left-hand value of the comparison; it is replaced each time
    /// StrategyIndicatorType changes to a new value.
    /// </summary>
    private StrategyIndicator indicator;
    private StrategyIndicatorVisibilityHelper indicatorHelper;
    /// <summary>
    /// Filled by PopulateSubTypeList from the indicator's class.
    /// </summary>
    private Array indicatorSubTypes;
    /// <summary>
    /// Index into IndicatorSubTypes; -1 means none selected, and SetSubType ignores it.
    /// </summary>
    private int indicatorSelectedSubTypeID;
    /// <summary>
    /// Number of bars to look back: GetComparativeStatus reads the indicator at bar id minus this
    /// value.
    /// </summary>
    private int indicatorPrevData;
    /// <summary>
    /// Right-hand indicator, read only when ComparativeType is Indicator.
    /// </summary>
    private StrategyIndicator comparativeIndicator;
    private Markers.Base.Enums.StrategyIndicatorType comparativeStrategyIndicatorType;
    private StrategyIndicatorVisibilityHelper comparativeIndicatorHelper;
    private Array comparativeIndicatorSubTypes;
    private int comparativeIndicatorSelectedSubTypeID;
    private int comparativeIndicatorPrevData;
    /// <summary>
    /// Stored as an int and cast by the ComparativeType property; it chooses the branch taken in
    /// GetComparativeStatus.
    /// </summary>
    private int comparativeTypeID;
    /// <summary>
    /// Stored as an int and cast by the ComparativePriceType property; used only when
    /// ComparativeType is Price.
    /// </summary>
    private int comparativePriceTypeID;
    /// <summary>
    /// Fixed number compared against when ComparativeType is Value.
    /// </summary>
    private decimal comparativeValue;

    /// <summary>
    /// Holds every value of the ComparativePriceType enum, filled in the constructor.
    /// </summary>
    public List<ComparativePriceType> ComparativePriceTypes { get; set; }

    public List<ComparativeType> ComparativeTypes { get; set; }

    /// <summary>
    /// Every StrategyIndicatorType value except the -1 placeholder that the constructor removes.
    /// </summary>
    public List<Markers.Base.Enums.StrategyIndicatorType> StrategyIndicatorTypes { get; set; }

    public StrategyIndicator Indicator
    {
      get
      {
        return this.indicator;
      }
      // Only a new, non-null indicator gets sub-types and event forwarding; assigning null just
      // stores it and notifies.
      set
      {
        if (this.indicator == value)
          return;
        this.indicator = value;
        this.OnPropertyChanged("Indicator");
        if (this.indicator == null)
          return;
        // Rebuild the sub-type choices for this indicator class before a default is chosen.
        this.IndicatorSubTypes = StrategyIndicatorItem.PopulateSubTypeList(this.indicator);
        // The default sub-type is 3 for moving-average indicators and 0 for all others.
        this.IndicatorSelectedSubTypeID = this.indicator is StrategyBaseMA ? 3 : 0;
        // Applied explicitly because the ID setter only calls SetSubType when the ID changes, for
        // example when it already held the same default.
        StrategyIndicatorItem.SetSubType(this.indicator, this.IndicatorSelectedSubTypeID);
        // Routes the indicator's property changes to Indicator_PropertyChanged, which re-raises
        // them from this item.
        this.Indicator.PropertyChanged += new PropertyChangedEventHandler(this.Indicator_PropertyChanged);
      }
    }

    public Markers.Base.Enums.StrategyIndicatorType StrategyIndicatorType
    {
      get
      {
        return this.strategyIndicatorType;
      }
      set
      {
        if (this.strategyIndicatorType == value)
          return;
        this.strategyIndicatorType = value;
        this.OnPropertyChanged("StrategyIndicatorType");
        // The visibility helper for the new type is fetched before the indicator is created.
        this.IndicatorHelper = StrategyIndicatorVisibilityHelper.GetStrategyIndicatorVisibility(value);
        // Reset to -1 first. SetSubType ignores -1, so the old indicator is left alone, and the
        // default that the Indicator setter assigns later (0 or 3) is then seen as a change and
        // notified.
        this.IndicatorSelectedSubTypeID = -1;
        StrategyIndicator si;
        // The returned ID selects which output series of the indicator is compared, e.g. 1 for the
        // DMI+ line of ADX or 2 for the MACD histogram.
        this.IndicatorDataValueID = StrategyIndicatorItem.CreateIndicator(value, this.ItemSource, out si);
        // Assigning through the property fills the sub-type list and hooks events; if
        // CreateIndicator matched no case, si is null and only the null is stored.
        this.Indicator = si;
      }
    }

    /// <summary>
    /// Set only from CreateIndicator's return value, which is 0 for an indicator's primary series.
    /// </summary>
    public int IndicatorDataValueID { get; set; }

    public StrategyIndicatorVisibilityHelper IndicatorHelper
    {
      get
      {
        return this.indicatorHelper;
      }
      set
      {
        if (this.indicatorHelper == value)
          return;
        this.indicatorHelper = value;
        this.OnPropertyChanged("IndicatorHelper");
      }
    }

    public Array IndicatorSubTypes
    {
      get
      {
        return this.indicatorSubTypes;
      }
      set
      {
        if (this.indicatorSubTypes == value)
          return;
        this.indicatorSubTypes = value;
        this.OnPropertyChanged("IndicatorSubTypes");
      }
    }

    public int IndicatorSelectedSubTypeID
    {
      get
      {
        return this.indicatorSelectedSubTypeID;
      }
      set
      {
        if (this.indicatorSelectedSubTypeID == value)
          return;
        this.indicatorSelectedSubTypeID = value;
        this.OnPropertyChanged("IndicatorSelectedSubTypeID");
        // SetSubType ignores -1, and if Indicator is null no type test matches, so nothing is set.
        StrategyIndicatorItem.SetSubType(this.Indicator, this.IndicatorSelectedSubTypeID);
      }
    }

    public int IndicatorPrevData
    {
      get
      {
        return this.indicatorPrevData;
      }
      set
      {
        if (this.indicatorPrevData == value)
          return;
        this.indicatorPrevData = value;
        // Changing it only notifies; the new offset takes effect at the next GetComparativeStatus
        // call.
        this.OnPropertyChanged("IndicatorPrevData");
      }
    }

    public StrategyIndicator ComparativeIndicator
    {
      get
      {
        return this.comparativeIndicator;
      }
      // Follows the same steps as the Indicator setter, applied to the indicator compared against
      // when ComparativeType is Indicator.
      set
      {
        if (this.comparativeIndicator == value)
          return;
        this.comparativeIndicator = value;
        this.OnPropertyChanged("ComparativeIndicator");
        if (this.comparativeIndicator == null)
          return;
        this.ComparativeIndicatorSubTypes = StrategyIndicatorItem.PopulateSubTypeList(this.comparativeIndicator);
        this.ComparativeIndicatorSelectedSubTypeID = this.comparativeIndicator is StrategyBaseMA ? 3 : 0;
        StrategyIndicatorItem.SetSubType(this.comparativeIndicator, this.ComparativeIndicatorSelectedSubTypeID);
        // Both indicators feed the same handler, so changes on either one are re-raised from this
        // item.
        this.comparativeIndicator.PropertyChanged += new PropertyChangedEventHandler(this.Indicator_PropertyChanged);
      }
    }

    public Markers.Base.Enums.StrategyIndicatorType ComparativeStrategyIndicatorType
    {
      get
      {
        return this.comparativeStrategyIndicatorType;
      }
      set
      {
        if (this.comparativeStrategyIndicatorType == value)
          return;
        this.comparativeStrategyIndicatorType = value;
        this.OnPropertyChanged("ComparativeStrategyIndicatorType");
        this.ComparativeIndicatorHelper = StrategyIndicatorVisibilityHelper.GetStrategyIndicatorVisibility(value);
        // Reset to -1 for the same reason as in StrategyIndicatorType, before the new comparative
        // indicator replaces the old one.
        this.ComparativeIndicatorSelectedSubTypeID = -1;
        StrategyIndicator si;
        this.ComparativeIndicatorDataValueID = StrategyIndicatorItem.CreateIndicator(value, this.ItemSource, out si);
        this.ComparativeIndicator = si;
      }
    }

    /// <summary>
    /// The output series read from ComparativeIndicator, as returned by CreateIndicator.
    /// </summary>
    public int ComparativeIndicatorDataValueID { get; set; }

    public StrategyIndicatorVisibilityHelper ComparativeIndicatorHelper
    {
      get
      {
        return this.comparativeIndicatorHelper;
      }
      set
      {
        if (this.comparativeIndicatorHelper == value)
          return;
        this.comparativeIndicatorHelper = value;
        this.OnPropertyChanged("ComparativeIndicatorHelper");
      }
    }

    public Array ComparativeIndicatorSubTypes
    {
      get
      {
        return this.comparativeIndicatorSubTypes;
      }
      set
      {
        if (this.comparativeIndicatorSubTypes == value)
          return;
        this.comparativeIndicatorSubTypes = value;
        this.OnPropertyChanged("ComparativeIndicatorSubTypes");
      }
    }

    public int ComparativeIndicatorSelectedSubTypeID
    {
      get
      {
        return this.comparativeIndicatorSelectedSubTypeID;
      }
      set
      {
        if (this.comparativeIndicatorSelectedSubTypeID == value)
          return;
        this.comparativeIndicatorSelectedSubTypeID = value;
        this.OnPropertyChanged("ComparativeIndicatorSelectedSubTypeID");
        StrategyIndicatorItem.SetSubType(this.ComparativeIndicator, this.ComparativeIndicatorSelectedSubTypeID);
      }
    }

    public int ComparativeIndicatorPrevData
    {
      get
      {
        return this.comparativeIndicatorPrevData;
      }
      set
      {
        if (this.comparativeIndicatorPrevData == value)
          return;
        this.comparativeIndicatorPrevData = value;
        this.OnPropertyChanged("ComparativeIndicatorPrevData");
      }
    }

    public int ComparativeTypeID
    {
      get
      {
        return this.comparativeTypeID;
      }
      set
      {
        if (this.comparativeTypeID == value)
          return;
        this.comparativeTypeID = value;
        this.OnPropertyChanged("ComparativeTypeID");
      }
    }

    public ComparativeType ComparativeType
    {
      get
      {
        // Casts the stored int directly; an int outside the defined values gives a ComparativeType
        // that matches no branch in GetComparativeStatus, which then returns false.
        return (ComparativeType) this.ComparativeTypeID;
      }
    }

    public int ComparativePriceTypeID
    {
      get
      {
        return this.comparativePriceTypeID;
      }
      set
      {
        if (this.comparativePriceTypeID == value)
          return;
        this.comparativePriceTypeID = value;
        this.OnPropertyChanged("ComparativePriceTypeID");
      }
    }

    public ComparativePriceType ComparativePriceType
    {
      get
      {
        // Reads the field rather than the ID property; a value the switch doesn't list falls to
        // the default case and compares with Close.
        return (ComparativePriceType) this.comparativePriceTypeID;
      }
    }

    public decimal ComparativeValue
    {
      get
      {
        return this.comparativeValue;
      }
      set
      {
        if (this.comparativeValue == value)
          return;
        this.comparativeValue = value;
        this.OnPropertyChanged("ComparativeValue");
      }
    }

    /// <summary>
    /// Serialized form of this item, refreshed by UpdateAdapter and read back by
    /// RestoreFromAdapter.
    /// </summary>
    [SerializationTarget]
    public StrategyIndicatorItem.PersistencyAdapter Adapter { get; set; }

    public StrategyIndicatorItem(OrderedStockDataCollection itemSource)
      : base(itemSource)
    {
      this.Adapter = new StrategyIndicatorItem.PersistencyAdapter();
      // The lists keep the order in which Enum.GetValues returns the values.
      this.ComparativePriceTypes = Enumerable.ToList<ComparativePriceType>(Enumerable.Cast<ComparativePriceType>((IEnumerable) Enum.GetValues(typeof (ComparativePriceType))));
      this.ComparativePriceTypeID = 0;
      this.ComparativeTypes = Enumerable.ToList<ComparativeType>(Enumerable.Cast<ComparativeType>((IEnumerable) Enum.GetValues(typeof (ComparativeType))));
      this.ComparativeTypeID = 0;
      this.StrategyIndicatorTypes = new List<Markers.Base.Enums.StrategyIndicatorType>(Enumerable.Cast<Markers.Base.Enums.StrategyIndicatorType>((IEnumerable) Enum.GetValues(typeof (Markers.Base.Enums.StrategyIndicatorType))));
      // Drops the -1 placeholder used as the type field's initial value; List.Remove does nothing
      // if the enum doesn't define it.
      this.StrategyIndicatorTypes.Remove((Markers.Base.Enums.StrategyIndicatorType) (-1));
      // Runs the type setter, which creates an SMA indicator over itemSource.
      this.StrategyIndicatorType = Markers.Base.Enums.StrategyIndicatorType.SMA;
      this.ComparativeStrategyIndicatorType = Markers.Base.Enums.StrategyIndicatorType.SMA;
    }

    /// <summary>
    /// The main indicator is always recalculated with true, whatever isHistoricalUpdate is; the
    /// comparative indicator is recalculated only when ComparativeType is Indicator, and it
    /// receives the argument unchanged.
    /// </summary>
    public override void Update(bool isHistoricalUpdate)
    {
      this.Indicator.Update(true);
      if (this.ComparativeType != ComparativeType.Indicator)
        return;
      this.ComparativeIndicator.Update(isHistoricalUpdate);
    }

    /// <summary>
    /// Evaluates the condition for bar id. The left value is series IndicatorDataValueID at id
    /// minus IndicatorPrevData, so id 10 with IndicatorPrevData 2 reads Values[8]. It returns false
    /// when that index is negative or past the computed values, when the entry holds null, or when
    /// no case matches.
    /// </summary>
    public override bool GetComparativeStatus(int id)
    {
      decimal num1 = new decimal();
      if (id - this.IndicatorPrevData < 0)
        return false;
      if (this.Indicator.Values.Count > id - this.IndicatorPrevData)
      {
        decimal? nullable = this.Indicator.Values[id - this.IndicatorPrevData].Values[this.IndicatorDataValueID];
        if (nullable.HasValue)
          num1 = nullable.Value;
        else
          return false;
      }
      else
        return false;
      decimal num2;
      // The comparative indicator uses its own look-back, so id 10 with
      // ComparativeIndicatorPrevData 0 reads its Values[10].
      if (this.ComparativeType == ComparativeType.Indicator)
      {
        if (id - this.ComparativeIndicatorPrevData < 0)
          return false;
        if (this.ComparativeIndicator.Values.Count > id - this.ComparativeIndicatorPrevData)
        {
          decimal? nullable = this.ComparativeIndicator.Values[id - this.ComparativeIndicatorPrevData].Values[this.ComparativeIndicatorDataValueID];
          if (nullable.HasValue)
            num2 = nullable.Value;
          else
            return false;
        }
        else
          return false;
        switch (this.RelationType)
        {
          case RelationType.Smaller:
            return num1 < num2;
          case RelationType.Bigger:
            return num1 > num2;
          case RelationType.Equal:
            return num1 == num2;
          case RelationType.BiggerEqual:
            return num1 >= num2;
          case RelationType.SmallerEqual:
            return num1 <= num2;
        }
      }
      else if (this.ComparativeType == ComparativeType.Price)
      {
        // Price comparisons use bar id itself with no look-back offset, so ItemSource must hold an
        // item at id.
        switch (this.ComparativePriceType)
        {
          case ComparativePriceType.High:
            num2 = this.ItemSource[id].High;
            break;
          case ComparativePriceType.Low:
            num2 = this.ItemSource[id].Low;
            break;
          case ComparativePriceType.Open:
            num2 = this.ItemSource[id].Open;
            break;
          case ComparativePriceType.HL2:
            // The averages are exact decimal divisions; for example, High 12 and Low 8 give an HL2
            // of 10.
            num2 = (this.ItemSource[id].High + this.ItemSource[id].Low) / new decimal(2);
            break;
          case ComparativePriceType.OHL3:
            num2 = (this.ItemSource[id].Open + this.ItemSource[id].High + this.ItemSource[id].Low) / new decimal(3);
            break;
          case ComparativePriceType.OHLC4:
            // OHLC4 example: Open 10, High 12, Low 8 and Close 14 sum to 44, which gives 11.
            num2 = (this.ItemSource[id].Open + this.ItemSource[id].High + this.ItemSource[id].Low + this.ItemSource[id].Close) / new decimal(4);
            break;
          default:
            // Covers Close and any value not listed above.
            num2 = this.ItemSource[id].Close;
            break;
        }
        switch (this.RelationType)
        {
          case RelationType.Smaller:
            return num1 < num2;
          case RelationType.Bigger:
            return num1 > num2;
          case RelationType.Equal:
            return num1 == num2;
          case RelationType.BiggerEqual:
            return num1 >= num2;
          case RelationType.SmallerEqual:
            return num1 <= num2;
        }
      }
      else if (this.ComparativeType == ComparativeType.Value)
      {
        // Compares with the fixed ComparativeValue, so no second series is read and no range check
        // is needed.
        switch (this.RelationType)
        {
          case RelationType.Smaller:
            return num1 < this.ComparativeValue;
          case RelationType.Bigger:
            return num1 > this.ComparativeValue;
          case RelationType.Equal:
            return num1 == this.ComparativeValue;
          case RelationType.BiggerEqual:
            return num1 >= this.ComparativeValue;
          case RelationType.SmallerEqual:
            return num1 <= this.ComparativeValue;
        }
      }
      // Reached when ComparativeType or RelationType matches no case.
      return false;
    }

    /// <summary>
    /// Returns the sub-type choices for an indicator's class as the values of the matching enum,
    /// and the first matching type test wins. Any other indicator, and null, gets a one-element
    /// string array whose only entry is null, so the list is never empty.
    /// </summary>
    internal static Array PopulateSubTypeList(StrategyIndicator indicator)
    {
      if (indicator is StrategyMACD)
        return (Array) Enum.GetValues(typeof (MAType));
      if (indicator is StrategyStochastic)
        return (Array) Enum.GetValues(typeof (StochasticType));
      if (indicator is StrategyATR)
        return (Array) Enum.GetValues(typeof (ATRType));
      if (indicator is StrategyBaseMA)
        return (Array) Enum.GetValues(typeof (MVASource));
      return (Array) new string[1];
    }

    /// <summary>
    /// Applies a sub-type index by casting it to the enum of the indicator's class, testing types
    /// in the same order as PopulateSubTypeList. An index of -1, a null indicator, or an indicator
    /// of any other class leaves everything unchanged.
    /// </summary>
    internal static void SetSubType(StrategyIndicator indicator, int selectedSubTypeID)
    {
      if (selectedSubTypeID == -1)
        return;
      if (indicator is StrategyMACD)
      {
        ((StrategyMACD) indicator).MACDType = (MAType) selectedSubTypeID;
      }
      else
      {
        if (indicator is StrategyStochastic)
        {
          ((StrategyStochastic) indicator).StochasticType = (StochasticType) selectedSubTypeID;
          return;
        }
        if (indicator is StrategyATR)
        {
          ((StrategyATR) indicator).ATRType = (ATRType) selectedSubTypeID;
          return;
        }
        if (!(indicator is StrategyBaseMA))
          return;
        ((StrategyBaseMA) indicator).MVAType = (MVASource) selectedSubTypeID;
      }
    }

    /// <summary>
    /// Builds the indicator for a type over itemsource and returns which of its output series to
    /// read. Types that share one class differ only in that index: BollUp, Bollinger and BollDown
    /// all create StrategyBollinger and return 0, 1 and 2. A type with no case leaves si null and
    /// returns 0.
    /// </summary>
    internal static int CreateIndicator(Markers.Base.Enums.StrategyIndicatorType type, OrderedStockDataCollection itemsource, out StrategyIndicator si)
    {
      int num = 0;
      si = (StrategyIndicator) null;
      switch (type)
      {
        case Markers.Base.Enums.StrategyIndicatorType.ADX:
          si = (StrategyIndicator) new StrategyADX(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.DMIPlus:
          si = (StrategyIndicator) new StrategyADX(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.DMIMinus:
          si = (StrategyIndicator) new StrategyADX(itemsource);
          num = 2;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.ATR:
          si = (StrategyIndicator) new StrategyATR(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.BollUp:
          si = (StrategyIndicator) new StrategyBollinger(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.Bollinger:
          si = (StrategyIndicator) new StrategyBollinger(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.BollDown:
          si = (StrategyIndicator) new StrategyBollinger(itemsource);
          num = 2;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.CCI:
          si = (StrategyIndicator) new StrategyCCI(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.EMA:
          si = (StrategyIndicator) new StrategyEMA(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.HH:
          si = (StrategyIndicator) new StrategyHH(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.LL:
          si = (StrategyIndicator) new StrategyLL(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.MACD:
          si = (StrategyIndicator) new StrategyMACD(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.MACDAverage:
          si = (StrategyIndicator) new StrategyMACD(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.MACDHistogram:
          si = (StrategyIndicator) new StrategyMACD(itemsource);
          num = 2;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.SMA:
          si = (StrategyIndicator) new StrategyMVA(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.PPO:
          si = (StrategyIndicator) new StrategyPPO(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.PPOAverage:
          si = (StrategyIndicator) new StrategyPPO(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.RSI:
          si = (StrategyIndicator) new StrategyRSI(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.RSIAverage:
          si = (StrategyIndicator) new StrategyRSI(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.SAR:
          si = (StrategyIndicator) new StrategySAR(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.Stochastic:
          si = (StrategyIndicator) new StrategyStochastic(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.StochasticAverage:
          si = (StrategyIndicator) new StrategyStochastic(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.TRIX:
          si = (StrategyIndicator) new StrategyTRIX(itemsource);
          break;
        case Markers.Base.Enums.StrategyIndicatorType.TRIXAverage:
          si = (StrategyIndicator) new StrategyTRIX(itemsource);
          num = 1;
          break;
        case Markers.Base.Enums.StrategyIndicatorType.WMA:
          si = (StrategyIndicator) new StrategyWMA(itemsource);
          break;
      }
      return num;
    }

    /// <summary>
    /// Re-raises a child indicator's event with this item as the sender, keeping the original
    /// property name.
    /// </summary>
    private void Indicator_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.OnPropertyChanged((object) this, e);
    }

    /// <summary>
    /// Each indicator refreshes its own adapter before its reference is stored, so the stored
    /// adapter holds its current settings. Both Indicator and ComparativeIndicator are dereferenced
    /// here, so both must be non-null.
    /// </summary>
    public override void UpdateAdapter()
    {
      this.Indicator.UpdateAdapter();
      this.Adapter.Indicator = this.Indicator.Adapter;
      this.Adapter.StrategyIndicatorType = this.StrategyIndicatorType;
      this.Adapter.IndicatorSelectedSubTypeID = this.IndicatorSelectedSubTypeID;
      this.Adapter.IndicatorPrevData = this.IndicatorPrevData;
      this.ComparativeIndicator.UpdateAdapter();
      this.Adapter.ComparativeIndicator = this.ComparativeIndicator.Adapter;
      this.Adapter.ComparativeStrategyIndicatorType = this.ComparativeStrategyIndicatorType;
      this.Adapter.ComparativeIndicatorSelectedSubTypeID = this.ComparativeIndicatorSelectedSubTypeID;
      this.Adapter.ComparativeIndicatorPrevData = this.ComparativeIndicatorPrevData;
      this.Adapter.ComparativeTypeID = this.ComparativeTypeID;
      // RelationTypeID and GroupNumber come from the base item and are saved alongside this item's
      // own fields.
      this.Adapter.RelationTypeID = this.RelationTypeID;
      this.Adapter.ComparativePriceTypeID = this.ComparativePriceTypeID;
      this.Adapter.ComparativeValue = this.ComparativeValue;
      this.Adapter.GroupNumber = this.GroupNumber;
    }

    /// <summary>
    /// Rebuilds state from Adapter, and the order matters. Setting the type first recreates the
    /// indicator with defaults, the saved indicator adapter is then restored into it, and only
    /// after that is the sub-type ID applied, since creating an indicator resets that ID to 0 or 3.
    /// If the saved type equals the current one, the setter returns early and the existing
    /// indicator is restored in place.
    /// </summary>
    public override void RestoreFromAdapter()
    {
      // Without a saved indicator adapter, the current indicator keeps its own sub-type and
      // look-back.
      if (this.Adapter.Indicator != null)
      {
        this.StrategyIndicatorType = this.Adapter.StrategyIndicatorType;
        if (this.Indicator != null)
        {
          this.Indicator.Adapter = this.Adapter.Indicator;
          this.Indicator.RestoreFromAdapter();
        }
        this.IndicatorSelectedSubTypeID = this.Adapter.IndicatorSelectedSubTypeID;
        this.IndicatorPrevData = this.Adapter.IndicatorPrevData;
      }
      if (this.Adapter.ComparativeIndicator != null)
      {
        this.ComparativeStrategyIndicatorType = this.Adapter.ComparativeStrategyIndicatorType;
        if (this.ComparativeIndicator != null)
        {
          this.ComparativeIndicator.Adapter = this.Adapter.ComparativeIndicator;
          this.ComparativeIndicator.RestoreFromAdapter();
        }
        this.ComparativeIndicatorSelectedSubTypeID = this.Adapter.ComparativeIndicatorSelectedSubTypeID;
        this.ComparativeIndicatorPrevData = this.Adapter.ComparativeIndicatorPrevData;
      }
      // These fields are restored even when neither indicator adapter was saved.
      this.ComparativeTypeID = this.Adapter.ComparativeTypeID;
      this.RelationTypeID = this.Adapter.RelationTypeID;
      this.ComparativePriceTypeID = this.Adapter.ComparativePriceTypeID;
      this.ComparativeValue = this.Adapter.ComparativeValue;
      this.GroupNumber = this.Adapter.GroupNumber;
    }

    /// <summary>
    /// Serialized under the XML type name StrategyItem and holds every setting that
    /// RestoreFromAdapter reads.
    /// </summary>
    [XmlType(TypeName = "StrategyItem")]
    public class PersistencyAdapter : Persistency.PersistencyAdapter
    {
      [SerializationTarget]
      public StrategyIndicator.PersistencyAdapter Indicator { get; set; }

      [SerializationTarget]
      public Markers.Base.Enums.StrategyIndicatorType StrategyIndicatorType { get; set; }

      [SerializationTarget]
      public int IndicatorSelectedSubTypeID { get; set; }

      [SerializationTarget]
      public int IndicatorPrevData { get; set; }

      [SerializationTarget]
      public StrategyIndicator.PersistencyAdapter ComparativeIndicator { get; set; }

      [SerializationTarget]
      public Markers.Base.Enums.StrategyIndicatorType ComparativeStrategyIndicatorType { get; set; }

      [SerializationTarget]
      public int ComparativeIndicatorSelectedSubTypeID { get; set; }

      [SerializationTarget]
      public int ComparativeIndicatorPrevData { get; set; }

      [SerializationTarget]
      public int ComparativeTypeID { get; set; }

      [SerializationTarget]
      public int RelationTypeID { get; set; }

      [SerializationTarget]
      public int ComparativePriceTypeID { get; set; }

      [SerializationTarget]
      public decimal ComparativeValue { get; set; }

      [SerializationTarget]
      public int GroupNumber { get; set; }

      /// <summary>
      /// Builds a new adapter with the same values, but copies the two indicator adapters through
      /// StrategyIndicator.PersistencyAdapter.Copy instead of sharing them.
      /// </summary>
      public static StrategyIndicatorItem.PersistencyAdapter Copy(StrategyIndicatorItem.PersistencyAdapter source)
      {
        return new StrategyIndicatorItem.PersistencyAdapter()
        {
          Indicator = StrategyIndicator.PersistencyAdapter.Copy(source.Indicator),
          StrategyIndicatorType = source.StrategyIndicatorType,
          IndicatorSelectedSubTypeID = source.IndicatorSelectedSubTypeID,
          IndicatorPrevData = source.IndicatorPrevData,
          ComparativeIndicator = StrategyIndicator.PersistencyAdapter.Copy(source.ComparativeIndicator),
          ComparativeStrategyIndicatorType = source.ComparativeStrategyIndicatorType,
          ComparativeIndicatorSelectedSubTypeID = source.ComparativeIndicatorSelectedSubTypeID,
          ComparativeIndicatorPrevData = source.ComparativeIndicatorPrevData,
          ComparativeTypeID = source.ComparativeTypeID,
          RelationTypeID = source.RelationTypeID,
          ComparativePriceTypeID = source.ComparativePriceTypeID,
          ComparativeValue = source.ComparativeValue,
          GroupNumber = source.GroupNumber
        };
      }
    }
  }
}
