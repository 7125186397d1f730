/*
 * Computes and draws a stochastic oscillator as two lines on a chart panel. The first line is %K,
 * or its Period2 average for the Slow type. The second is a Period3 signal line drawn with the
 * dashed alternate pen. Update either rebuilds every value through CalculateAll or refreshes only
 * the newest bar through CalculateLast. Both static methods share three caller-owned cache lists
 * (per-bar lowest low, highest high and %K), so CalculateLast relies on CalculateAll having filled
 * them first for the same series and settings. Settings come from indicator defaults at
 * construction and move to and from a persistency adapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.Persistency.Adapters;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using Pen = System.Drawing.Pen;


namespace Markers.View.Charting.Indicators {
  public class Stochastic : MABasedSeries {
    [Category("Markers Settings")]
    public decimal Period2 {
      get { return (decimal) GetValue(Period2Property); }
      set { SetValue(Period2Property, value); }
    }
    [Category("Markers Settings")]
    public decimal Period3 {
      get { return (decimal) GetValue(Period3Property); }
      set { SetValue(Period3Property, value); }
    }
    [Category("Markers Settings")]
    public SolidColorBrush Color2 {
      get { return (SolidColorBrush) GetValue(Color2Property); }
      set { SetValue(Color2Property, value); }
    }
    static void OnColor2PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
      (source as Stochastic).OnColor2Changed((SolidColorBrush) e.NewValue);
    }

    /// <summary>
    /// Keeps the dashed signal pen in step with Color2 and redraws the default layer; altPen must
    /// already exist when this runs.
    /// </summary>
    void OnColor2Changed(SolidColorBrush value) {
      var c = value.Color.ToDrawingColor();
      altPen.Color = c;
      Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
    }
    [Category("Markers Settings")]
    public StochasticType StochasticType {
      get { return (StochasticType) GetValue(StochasticTypeProperty); }
      set { SetValue(StochasticTypeProperty, value); }
    }
    /// <summary>
    /// Holds the settings written by UpdateAdapter and read back by RestoreFromAdapter.
    /// </summary>
    [SerializationTarget]
    public PersistencyAdapter Adapter {
      get;
      set;
    }

    public static readonly DependencyProperty Period2Property
      = DependencyProperty.Register("Period2", typeof(decimal), typeof(Stochastic),
      new UIPropertyMetadata(new decimal(5), OnPropertyChanged));
    public static readonly DependencyProperty Period3Property
      = DependencyProperty.Register("Period3", typeof(decimal), typeof(Stochastic),
      new UIPropertyMetadata(new decimal(3), OnPropertyChanged));
    public static readonly DependencyProperty Color2Property
      = DependencyProperty.Register("Color2", typeof(SolidColorBrush), typeof(Stochastic),
      new UIPropertyMetadata(null, OnColor2PropertyChanged));
    public static readonly DependencyProperty StochasticTypeProperty
      = DependencyProperty.Register("StochasticType", typeof(StochasticType), typeof(Stochastic),
      new UIPropertyMetadata(StochasticType.Fast, OnPropertyChanged));

    protected Pen altPen;
    /// <summary>
    /// Per-bar caches with one entry per bar: the lowest Low and the highest High over the Period
    /// bars ending at that bar; CalculateLast overwrites or appends only the last entry.
    /// </summary>
    readonly List<decimal> minMinTmp = new List<decimal>();
    readonly List<decimal> maxMaxTmp = new List<decimal>();

    /// <summary>
    /// Per-bar %K cache that CalculateLast reads for the slow average, the signal line and the
    /// flat-range fallback.
    /// </summary>
    readonly List<decimal?> kList = new List<decimal?>();

    public Stochastic(Panels.ChartPanel host) : base(host) {
      Adapter = new PersistencyAdapter();
      InitLineTypes(new[] { SeriesLineType.MainSolid, SeriesLineType.ViceDash });
      // Created before the defaults are applied, because assigning Color2 below runs
      // OnColor2Changed, which sets this pen's colour.
      altPen = new Pen(defaultPen.Brush, BaseLineWidth);
      // Looks up saved defaults for this indicator type; when none match, the registered defaults
      // stay (Period2 5, Period3 3, Fast, no Color2).
      IndicatorDefaultSettings ids = DefaultSettings.Instance.IndicatorsDefaultSettings
        .FirstOrDefault(c => c.Type == this.ToIndicatorType());
      if (ids == null)
        return;
      BaseLineWidth = ids.BaseLineWidth;
      Color = ids.Color;
      Color2 = ids.Color2;
      Period = ids.Period;
      Period2 = ids.Period2;
      Period3 = ids.Period3;
      StochasticType = ids.StochasticType;
    }

    protected override string GetBadgeInfoPeriods() {
      return string.Format("{0}; {1}; {2}", Period.ToString(), Period2.ToString(), Period3.ToString());
    }

    public override void Update(bool isHistoricalUpdate = true) {
      if (isHistoricalUpdate)
        values.Clear();
      OrderedStockDataCollection osd = ItemsSource;
      if ((osd == null) || (osd.Count == 0) || (Period == 0) || (Period2 == 0) || (Period3 == 0))
        return;
      if (isHistoricalUpdate) {
        values = CalculateAll(osd, Period, Period2, Period3, StochasticType, minMinTmp, maxMaxTmp, kList);
      } else {
        IndicatorData ida = CalculateLast(ItemsSource, Period, Period2, Period3, StochasticType, 
          minMinTmp, maxMaxTmp, kList);
        if (ida != null) {
          // A matching timestamp means the newest bar changed, so its value is replaced rather
          // than added as a new point.
          if (values.Count > 0 && ida.DateTime == values[values.Count - 1].DateTime) {
            values[values.Count - 1] = ida;
          } else {
            values.Add(ida);
          }
        }
      }
      base.Update(isHistoricalUpdate);
    }

    /// <summary>
    /// Returns one IndicatorData per bar: dimension 0 is %K (raw, summed over Period2, or
    /// Period2-averaged depending on the type), followed by its Period3 average. The three lists
    /// are cleared and refilled so CalculateLast can continue from them.
    /// </summary>
    public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd,
      decimal period, decimal period2, decimal period3, StochasticType stochasticType,
      List<decimal> minMinTmp, List<decimal> maxMaxTmp, List<decimal?> kList) {
      var res = new List<IndicatorData>();
      if ((osd == null) || (osd.Count == 0) || (period == 0) || (period2 == 0) || (period3 == 0))
        return res;
      minMinTmp.Clear();
      maxMaxTmp.Clear();
      kList.Clear();
      for (int i = 0; i < osd.Count; i++) {
        decimal minMin = osd[i].Low;
        // Before the first full Period window a bar keeps its own Low and a High of 0; with Period
        // 5, bars 0 to 3 stay this way and bar 4 is the first to scan bars 0 to 4.
        decimal maxMax = 0;
        if (i - period + 1 > -1) {
          for (int j = (int) (i - period + 1); j < i + 1; j++) {
            minMin = Math.Min(minMin, osd[j].Low);
            maxMax = Math.Max(maxMax, osd[j].High);
          }
        }
        minMinTmp.Add(minMin);
        maxMaxTmp.Add(maxMax);
      }
      decimal? k = null;
      // The Fast type sums Period2 bars inside %K; every other type uses a single bar here, and
      // only the Slow type averages %K over Period2 afterwards.
      decimal kPeriod = period2;
      if (stochasticType != StochasticType.Fast)
        kPeriod = 1;
      for (int i = 0; i < osd.Count; i++) {
        decimal delta = 0;
        decimal deltaMax = 0;
        // %K starts once both windows are full; with Period 5 and kPeriod 3 the first bar is 7.
        // Example: close 12, lowest low 10 and highest high 15 give 100 * 2 / 5 = 40.
        if (i > period - 1 + (kPeriod - 1)) {
          for (int j = (int) (i - kPeriod + 1); j < i + 1; j++) {
            delta += osd[j].Close - minMinTmp[j];
            deltaMax += maxMaxTmp[j] - minMinTmp[j];
          }
          // A zero range leaves k unchanged, so a flat window repeats the previous %K, or null
          // before the first one.
          if (deltaMax != 0)
            k = 100 * (delta / deltaMax);
        }
        kList.Add(k);
        // For Slow, raw %K goes only to kList; the averaged line is added to res in the next loop.
        if (stochasticType != StochasticType.Slow)
          IndicatorSeries.AddValue(osd[i].Date, k, res);
      }
      if (stochasticType == StochasticType.Slow) {
        for (int i = 0; i < osd.Count; i++) {
          decimal delta = 0;
          decimal? k2 = null;
          // This is the same start test used for %K when kPeriod is 1. A kList entry that is still
          // null after a flat range adds nothing.
          if (i > period - 1 + (period2 - 1)) {
            for (int j = (int) (i - period2 + 1); j < i + 1; j++) {
              delta += kList[j] ?? 0;
            }
            k2 = delta / period2;
          }
          IndicatorSeries.AddValue(osd[i].Date, k2, res);
        }
      }
      // The signal line is the Period3 average from CalculateMVA over dimension 0 of res, added to
      // the same entries as a second value.
      var mvaList = CalculateMVA(period3, GetValuesOfDimension(0, res));
      AddValues(mvaList, res);
      return res;
    }

    /// <summary>
    /// Recomputes only the newest bar from the cache lists. Each list's last entry is overwritten
    /// when its count already equals the bar count, otherwise a new entry is appended, so the lists
    /// must hold exactly one entry per earlier bar. Returns null when fewer than Period bars exist.
    /// </summary>
    public static IndicatorData CalculateLast(OrderedStockDataCollection osd,
      decimal period, decimal period2, decimal period3, StochasticType stochasticType, 
      List<decimal> minMinTmp, List<decimal> maxMaxTmp, List<decimal?> kList) {
      if ((osd == null) || (osd.Count == 0) || (period == 0) || (period2 == 0) || (period3 == 0))
        return null;
      decimal minMin = osd[osd.Count - 1].Low;
      decimal maxMax = 0;
      if (osd.Count - period < 0)
        return null;
      for (int j = (int) (osd.Count - period); j < osd.Count; j++) {
        minMin = Math.Min(minMin, osd[j].Low);
        maxMax = Math.Max(maxMax, osd[j].High);
      }
      if (osd.Count == minMinTmp.Count) {
        minMinTmp[minMinTmp.Count - 1] = minMin;
        maxMaxTmp[maxMaxTmp.Count - 1] = maxMax;
      } else {
        minMinTmp.Add(minMin);
        maxMaxTmp.Add(maxMax);
      }
      decimal? k = null;
      decimal kPeriod = period2;
      if (stochasticType != StochasticType.Fast)
        kPeriod = 1;
      decimal delta = 0;
      decimal deltaMax = 0;
      if (osd.Count - kPeriod < 0)
        return null;
      for (int j = (int) (osd.Count - kPeriod); j < osd.Count; j++) {
        delta += osd[j].Close - minMinTmp[j];
        deltaMax += maxMaxTmp[j] - minMinTmp[j];
      }
      // With a zero range, %K falls back to the previous bar's cached value, matching the
      // carry-over in CalculateAll.
      if (deltaMax != 0)
        k = 100 * (delta / deltaMax);
      else if (osd.Count > 1 && kList.Count >= osd.Count - 1)
        k = kList[osd.Count - 2];
      if (osd.Count == kList.Count)
        kList[kList.Count - 1] = k;
      else
        kList.Add(k);
      var kList2 = new List<decimal?>();
      if (stochasticType == StochasticType.Slow) {
        if (osd.Count - period3 < 0)
          return null;
        // Rebuilds the Period2 average of %K for the last Period3 bars, because the signal line
        // needs all of them. Bars before the first full window give null, and a null %K entry adds
        // nothing.
        for (int i = (int) (osd.Count - period3); i < osd.Count; i++) {
          decimal buff = 0;
          if (i < period + period2 - 1) {
            kList2.Add(null);
            continue;
          }
          for (int j = (int) (i - period2 + 1); j < i + 1; j++) {
            buff += kList[j] ?? 0;
          }
          kList2.Add(buff / period2);
        }
        if (kList2.Count - period3 < 0)
          return null;
        // The signal is the mean of the rebuilt averages; nulls add nothing but still count in the
        // Period3 divisor.
        decimal buff2 = 0;
        for (int i = (int)(kList2.Count - period3); i < kList2.Count; i++) {
          if (kList2[i].HasValue)
            buff2 += kList2[i].Value;
        }
        var k3 = buff2 / period3;
        var idks = new List<decimal?>() { kList2[kList2.Count - 1], k3 };
        return new IndicatorData(osd[osd.Count - 1].Date, idks);
      } else {
        // For non-Slow types the signal is the mean of the last Period3 %K entries; nulls still
        // count in the divisor, so entries null, 40 and 50 with Period3 3 give 30.
        if (kList.Count - period3 < 0)
          return null;
        decimal buff2 = 0;
        for (int i = (int)(kList.Count - period3); i < kList.Count; i++) {
          if (kList[i].HasValue)
            buff2 += kList[i].Value;
        }
        var k3 = buff2 / period3;
        var idks = new List<decimal?>() { kList[kList.Count - 1], k3 };
        return new IndicatorData(osd[osd.Count - 1].Date, idks);
      }
    }

    /// <summary>
    /// ViceDash is the signal line, drawn with altPen in Color2; every other line uses the main
    /// pen.
    /// </summary>
    public override Pen GetDrawingPen(SeriesLineType lineType, int lineIdx) {
      if (lineType == SeriesLineType.ViceDash)
        return altPen;
      return Pen;
    }

    /// <summary>
    /// Writes the current settings into the existing Adapter; CreateAdapter builds a separate
    /// adapter with the same fields.
    /// </summary>
    public override void UpdateAdapter() {
      Adapter.Type = this.ToIndicatorType();
      Adapter.ColorString = Color.Color.ToSerializableString();
      Adapter.ColorString2 = Color2.Color.ToSerializableString();
      Adapter.BaseLineWidth = BaseLineWidth;
      Adapter.Period = Period;
      Adapter.Period2 = Period2;
      Adapter.Period3 = Period3;
      Adapter.StochasticType = StochasticType;
    }

    public PersistencyAdapter CreateAdapter() {
      return new PersistencyAdapter() {
        Type = this.ToIndicatorType(),
        ColorString = Color.Color.ToSerializableString(),
        ColorString2 = Color2.Color.ToSerializableString(),
        BaseLineWidth = BaseLineWidth,
        Period = Period,
        Period2 = Period2,
        Period3 = Period3,
        StochasticType = StochasticType
      };
    }

    /// <summary>
    /// Saves written before the signal colour was kept have no Color2; it then stays as it is.
    /// </summary>
    public override void RestoreFromAdapter() {
      Color = new SolidColorBrush(Adapter.ColorString.ToColor());
      if (Adapter.ColorString2 != null)
        Color2 = new SolidColorBrush(Adapter.ColorString2.ToColor());
      BaseLineWidth = Adapter.BaseLineWidth;
      Period = Adapter.Period;
      Period2 = Adapter.Period2;
      Period3 = Adapter.Period3;
      StochasticType = Adapter.StochasticType;
    }

    /// <summary>
    /// Extends the three-period adapter with the stochastic type; XmlType gives it its own XML type
    /// name instead of the nested class name.
    /// </summary>
    [XmlType(TypeName="StochasticPersistencyAdapter")]
    public class PersistencyAdapter : PersistencyAdapter3Period {
      [SerializationTarget]
      public StochasticType StochasticType {
        get;
        set;
      }
    }
  }
}
