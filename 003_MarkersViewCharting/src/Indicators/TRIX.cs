/*
 * Computes and draws TRIX, the bar-to-bar percent change of a triple exponential moving average of
 * closes, plus a Period2 moving average of it as the dashed signal line. Update rebuilds all
 * values with CalculateAll on a historical update. Otherwise it takes only the newest bar from
 * CalculateLast and replaces the last value when its timestamp matches. CalculateLast keeps no
 * state between calls and reruns the averages over a trailing stretch of bars. Settings load from
 * indicator defaults and go to and from a two-period adapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.Persistency.Adapters;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Series;
using Markers.View.Charting.UserControls;
using Pen = System.Drawing.Pen;


namespace Markers.View.Charting.Indicators {
  internal class TRIX : MABasedSeries {
    [Category("Markers Settings")]
    public decimal Period2 {
      get { return (decimal) GetValue(Period2Property); }
      set { SetValue(Period2Property, value); }
    }
    [Category("Markers Settings")]
    public SolidColorBrush Color2 {
      get { return (SolidColorBrush) GetValue(Color2Property); }
      set { SetValue(Color2Property, value); }
    }
    static void OnColor2PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
      (source as TRIX).OnColor2Changed((SolidColorBrush) e.NewValue);
    }

    /// <summary>
    /// Keeps the dashed signal pen in step with Color2 and redraws the default layer.
    /// </summary>
    void OnColor2Changed(SolidColorBrush value) {
      var c = value.Color.ToDrawingColor();
      altPen.Color = c;
      Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
    }

    [SerializationTarget]
    public PersistencyAdapter2Period Adapter {
      get;
      set;
    }

    public static readonly DependencyProperty Period2Property
      = DependencyProperty.Register("Period2", typeof(decimal), typeof(TRIX),
      new UIPropertyMetadata(new decimal(26), OnPropertyChanged));
    public static readonly DependencyProperty Color2Property
      = DependencyProperty.Register("Color2", typeof(SolidColorBrush), typeof(TRIX),
      new UIPropertyMetadata(null, OnColor2PropertyChanged));

    protected Pen altPen;

    public TRIX(Panels.ChartPanel host) : base(host) {
      Adapter = new PersistencyAdapter2Period();
      InitLineTypes(new[] { SeriesLineType.MainSolid, SeriesLineType.ViceDash });
      // Created before the defaults are applied, because assigning Color2 below runs
      // OnColor2Changed, which sets this pen's colour.
      altPen = new Pen(defaultPen.Brush, BaseLineWidth);
      IndicatorDefaultSettings ids = DefaultSettings.Instance.IndicatorsDefaultSettings
        .FirstOrDefault(c => c.Type == this.ToIndicatorType());
      if (ids == null)
        return;
      BaseLineWidth = ids.BaseLineWidth;
      Color = ids.Color;
      Color2 = ids.Color2;
      Period = ids.Period;
      Period2 = ids.Period2;
    }

    protected override string GetBadgeInfoPeriods() {
      return string.Format("{0}; {1}", Period.ToString(), Period2.ToString());
    }

    public override void Update(bool isHistoricalUpdate = true) {
      if (isHistoricalUpdate)
        values.Clear();
      OrderedStockDataCollection osd = ItemsSource;
      if ((osd == null) || (osd.Count == 0) || (Period == 0) || (Period2 == 0))
        return;
      if (isHistoricalUpdate) {
        values = CalculateAll(osd, Period, Period2);
      } else {
        IndicatorData ida = CalculateLast(osd, Period, Period2);
        if (ida != null) {
          if (values.Count > 0 && ida.DateTime == values[values.Count - 1].DateTime) {
            values[values.Count - 1] = ida;
          } else {
            values.Add(ida);
          }
        }
      }
      base.Update(isHistoricalUpdate);
    }

    public static List<IndicatorData> CalculateAll(OrderedStockDataCollection osd,
      decimal period, decimal period2) {
      var res = new List<IndicatorData>();
      if ((osd == null) || (osd.Count == 0) || (period == 0) || (period2 == 0))
        return res;
      // Smoothing factor for each average; Period 9 gives K = 0.2 and I_K = 0.8, so each step
      // takes 20% of the new value and 80% of the previous one.
      var K = 2m / (period + 1);
      var I_K = 1m - K;
      // All three averages are seeded with the first close, so bar 0 only provides that seed.
      decimal E1PTms = osd[0].Close,
        E2PTms = osd[0].Close,
        E3PTms = osd[0].Close;
      decimal? trix = null;
      for (int i = 0; i < osd.Count; ++i) {
        if (i > 0) {
          var E3PTms_1 = E3PTms;
          E1PTms = osd[i].Close * K + E1PTms * I_K;
          E2PTms = E1PTms * K + E2PTms * I_K;
          E3PTms = E2PTms * K + E3PTms * I_K;
          // Values stay null until bar 2 * Period + 1 so the seeded averages can settle; with
          // Period 9 the first value is at bar 19.
          if (i > period*2)
            trix = ((E3PTms - E3PTms_1) / E3PTms_1) * 100;
        }
        IndicatorSeries.AddValue(osd[i].Date, trix, res);
      }
      // The signal line is the Period2 average from CalculateMVA over dimension 0, added to the
      // same entries as a second value.
      var mvaList = CalculateMVA(period2, GetValuesOfDimension(0,res));
      AddValues(mvaList, res);
      return res;
    }

    public static IndicatorData CalculateLast(OrderedStockDataCollection osd,
      decimal period, decimal period2) {
      if ((osd == null) || (osd.Count == 0) || (period == 0) || (period2 == 0))
        return null;
      var K = 2m / (period + 1);
      var I_K = 1m - K;
      // Restarts the averages Count - 10 * Period - Period2 bars back (clamped to 0) instead of at
      // bar 0. With 200 bars, Period 9 and Period2 26, they start at bar 84 and yield 115 changes.
      // Because the seed differs, a value can differ slightly from CalculateAll's for the same
      // bar.
      var startSize = (int) (osd.Count - 10*period - period2);
      if (startSize < 0)
        startSize = 0;
      decimal E1PTms = osd[startSize].Close,
        E2PTms = osd[startSize].Close,
        E3PTms = osd[startSize].Close;
      var list = new List<decimal>();
      for (int i = startSize+1; i < osd.Count; ++i) {
        var E3PTms_1 = E3PTms;
        E1PTms = osd[i].Close * K + E1PTms * I_K;
        E2PTms = E1PTms * K + E2PTms * I_K;
        E3PTms = E2PTms * K + E3PTms * I_K;
        // Every bar after the start adds a change here, with no 2 * Period wait.
        list.Add(((E3PTms - E3PTms_1)/E3PTms_1)*100);
      }
      // Returns null until Period2 changes exist; the signal is their plain mean.
      if (list.Count - period2 < 0)
        return null;
      decimal buff = 0;
      for (int i = (int)(list.Count - period2); i < list.Count; i++)
        buff += list[i];
      var idks = new List<decimal?>() { list[list.Count - 1], buff / period2 };
      return new IndicatorData(osd[osd.Count - 1].Date, idks);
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
    }

    public PersistencyAdapter2Period CreateAdapter() {
      return new PersistencyAdapter2Period() {
        Type = this.ToIndicatorType(),
        ColorString = Color.Color.ToSerializableString(),
        ColorString2 = Color2.Color.ToSerializableString(),
        BaseLineWidth = BaseLineWidth,
        Period = Period,
        Period2 = Period2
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
    }
  }
}
