/*
 * Draws a two-anchor retracement: horizontal lines at both anchors' price levels, plus one line
 * per entry of PercentList placed at that fraction of the price move between the anchors, each
 * running from the leftmost anchor to RightX. Draw, DrawHitTest and DrawGroupSelection each
 * recompute RightX from IsRightExtension first, then render through DrawBase and DrawLines.
 * AddDrawElement and AddLines trace the same lines into AreaPath. The nested PersistencyAdapter
 * carries the percents, extension flag, colour, width and anchors; UpdateAdapter fills it and
 * RestoreFromAdapter reads it back. Edits to the percent list and toggles of IsRightExtension both
 * redraw the host's plot area.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;
using Markers.View.Charting.Panels;
using System.Windows;
using System.Xml.Serialization;

namespace Markers.View.Charting.Drawings {
  /// <summary>
  /// points[0] is the 0% anchor and points[1] the 100% anchor; GetRightX and DrawPercent are
  /// virtual so derived drawings can replace them.
  /// </summary>
  public class Fibonacci : BaseLine, IPersistencyAdapterProvider<Fibonacci.PersistencyAdapter> {
    /// <summary>
    /// Pixel X where every level line ends; it is only current after GetRightX has run, which each
    /// draw pass and the IsRightExtension change callback do first.
    /// </summary>
    protected float RightX;

    #region PersistencyAdapter

    [XmlType(TypeName = "FibonacciPersistencyAdapter")]
    public class PersistencyAdapter : ChartDrawing.PersistencyAdapter {
      [SerializationTarget]
      public List<float> PercentList { get; set; }

      [SerializationTarget]
      public bool IsRightExtension { get; set; }

      /// <summary>
      /// Defaults to extending right, matching the default value of IsRightExtensionProperty.
      /// </summary>
      public PersistencyAdapter() {
        IsRightExtension = true;
      }

      /// <summary>
      /// Deep copy: anchors are rebuilt as new AnchorPoint objects and the percents go into a new
      /// list, so later edits to the clone leave this adapter unchanged.
      /// </summary>
      public object Clone() {
        PersistencyAdapter adapter = new PersistencyAdapter();
        adapter.BaseLineWidth = BaseLineWidth;
        adapter.ColorString = ColorString;
        adapter.State = State;
        adapter.Type = Type;
        adapter.Points = new List<AnchorPoint>();

        if (Points != null)
          foreach (AnchorPoint point in Points)
            adapter.Points.Add(new AnchorPoint() { X = point.X, Y = point.Y });

        adapter.PercentList = new List<float>();
        foreach (float percent in PercentList)
          adapter.PercentList.Add(percent);

        adapter.IsRightExtension = IsRightExtension;
        return adapter;
      }
    }

    [SerializationTarget]
    public PersistencyAdapter Adapter { get; set; }

    #endregion

    public static readonly DependencyProperty PercentListProperty = DependencyProperty.Register("PercentList",
      typeof(QuickObservableCollection<float>),
      typeof(Fibonacci),
      new UIPropertyMetadata(null)
      );

    public QuickObservableCollection<float> PercentList {
      get { return GetValue(PercentListProperty) as QuickObservableCollection<float>; }
      set { SetValue(PercentListProperty, value); }
    }

    /// <summary>
    /// Defaults to true; WPF calls the change callback only when the value actually changes, so
    /// assigning the same value again neither recomputes RightX nor redraws.
    /// </summary>
    public static readonly DependencyProperty IsRightExtensionProperty = DependencyProperty.Register("IsRightExtension",
      typeof(bool),
      typeof(Fibonacci),
      new UIPropertyMetadata(true, OnIsRightExtensionPropertyChanged)
      );

    public bool IsRightExtension {
      get { return (bool)GetValue(IsRightExtensionProperty); }
      set { SetValue(IsRightExtensionProperty, value); }
    }

    private static void OnIsRightExtensionPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
      (source as Fibonacci).OnIsRightExtensionChanged((bool)e.NewValue);
    }

    private void OnIsRightExtensionChanged(bool value) {
      RightX = GetRightX(value);
      Host.DrawAll(UpdateReason.PlotAreaInvalidated);
    }

    public Fibonacci(ChartPanel host, AnchorPoint startPoint)
      : base(host, startPoint) {
      Adapter = new PersistencyAdapter();
      PercentList = new QuickObservableCollection<float>();

      // Seeds the percents and extension flag from the first default-settings entry whose Type
      // matches this drawing; with no match the list stays empty and IsRightExtension keeps its
      // default true.
      ChartDrawingDefaultSettings defaults = DefaultSettings.Instance.ChartDrawingsDefaultSettings.FirstOrDefault(c => c.Type == this.ToDrawingType());
      if (defaults != null) {
        if (defaults.PercentList != null)
          foreach (float percent in defaults.PercentList)
            PercentList.Add(percent);
        IsRightExtension = defaults.IsRightExtension;
      }

      // Subscribed only after the defaults are added, so seeding the list reports nothing to the
      // host.
      PercentList.CollectionChanged += new NotifyCollectionChangedEventHandler(PercentList_CollectionChanged);
      DefaultCursor = ChartCursors.Fibonacci;
    }

    /// <summary>
    /// Unless the drawing is still in Setup, rebuilds the list as it was before this change and
    /// passes it to the host sorted ascending; the plot is redrawn either way. For Add the new
    /// items are removed from a copy of the current list, and for Remove the old items are appended
    /// back. Any other action reports the current list unchanged. Example: the current list {0.382,
    /// 0.5, 0.618} after adding 0.618 gives {0.382, 0.5}.
    /// </summary>
    void PercentList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      if (CurrentStatus != ChartDrawing.DrawingStatus.Setup) {
        List<float> previousPercents = new List<float>();

        foreach (float f in PercentList)
          previousPercents.Add(f);

        if (e.Action == NotifyCollectionChangedAction.Add)
          foreach (object item in e.NewItems)
            previousPercents.Remove((float)item);
        else if (e.Action == NotifyCollectionChangedAction.Remove)
          foreach (object item in e.OldItems)
            previousPercents.Add((float)item);

        Host.FibonacciPercentListChanged(this, previousPercents.OrderBy(p => p).ToList());
      }

      Host.DrawAll(UpdateReason.PlotAreaInvalidated);
    }

    /// <summary>
    /// RightX is refreshed first because GetRightX reads PlotRect and the anchor positions. The
    /// connector between the anchors is drawn only when the drawing is selected.
    /// </summary>
    public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated) {
      RightX = GetRightX(IsRightExtension);

      ReleaseResources();

      DrawBase((point, point2) => {
        if (IsSelected)
          g.DrawLine(Pen, point, point2);

        DrawLines(g, Pen, point, point2);

        DrawGripElement(g);
      });
    }

    public override void DrawHitTest(Graphics g) {
      RightX = GetRightX(IsRightExtension);

      DrawBase((point, point2) => {
        if (IsHitTested) {
          if (IsSelected)
            g.DrawLine(HitTestPen, point, point2);

          DrawLines(g, HitTestPen, point, point2);
        }
        DrawGripElementHitTest(g);
      });
    }

    public override void DrawGroupSelection(Graphics g) {
      RightX = GetRightX(IsRightExtension);

      DrawBase((point, point2) => {
        g.DrawLine(GroupSelectionPen, point, point2);
        DrawLines(g, GroupSelectionPen, point, point2);
        DrawGripElementGroupSelection(g);
      });
    }

    /// <summary>
    /// Draws the 0% line at p1 and the 100% line at p2, then each percent level. Only the normal
    /// pen (drawPen == Pen) gets dashed level lines and text labels; the hit-test and
    /// group-selection pens draw solid lines without labels.
    /// </summary>
    private void DrawLines(Graphics g, Pen drawPen, PointF p1, PointF p2) {
      float left = Math.Min(p1.X, p2.X);

      // Nothing to draw when the leftmost anchor lies right of the plot area.
      if (left > Host.PlotRect.Right)
        return;

      PointF point1, point2;

      point1 = new PointF(left, p1.Y);
      point2 = new PointF(RightX, p1.Y);
      g.DrawLine(drawPen, point1, point2);
      DrawPercent(g, 0, p1, Pen == drawPen);

      point1 = new PointF(left, p2.Y);
      point2 = new PointF(RightX, p2.Y);
      g.DrawLine(drawPen, point1, point2);
      DrawPercent(g, 1, p2, Pen == drawPen);

      // delta is in price units (anchor Y values), not pixels; each level is computed in price
      // space and converted to pixels afterwards.
      float delta = points[0].Y - points[1].Y;

      Pen dashedPen = null;
      if (drawPen == Pen)
        dashedPen = new Pen(drawPen.Brush, drawPen.Width) { DashStyle = DashStyle.Dash };

      foreach (var percent in PercentList) {
        // Example: points[0].Y = 100 and points[1].Y = 80 give delta 20, so 0.382 yields 100 -
        // 7.64 = 92.36, and 1.0 lands on the second anchor.
        float y = (float)(points[0].Y - delta * percent);

        // Levels that fail IsInSecondaryViewport are skipped; only the Y of the converted point is
        // used.
        if (IsInSecondaryViewport(y)) {
          float pixelY = Host.Adjust(new AnchorPoint(new DateTime(), y)).Y;
          if (dashedPen != null) {
            point1 = new PointF(left, pixelY);
            point2 = new PointF(RightX, pixelY);
            g.DrawLine(dashedPen, point1, point2);
            DrawPercent(g, percent, new PointF(left, pixelY), Pen == drawPen);
          } else {
            g.DrawLine(drawPen, new PointF(left, pixelY), new PointF(RightX, pixelY));
          }
        }
      }

      if (dashedPen != null)
        dashedPen.Dispose();
    }

    /// <summary>
    /// Writes "percent (value)" ending 5 px left of RightX and 2 px above the line. The "P" format
    /// turns 0.382 into 38.20 % in the current culture's style. The font is created and disposed on
    /// every call.
    /// </summary>
    protected virtual void DrawPercent(Graphics g, double percent, PointF point, bool isvisible) {
      if (!isvisible)
        return;

      string text = string.Format("{0} ({1})", percent.ToString("P"), Host.Adjust(point).Y.ToString("F2"));
      using (Font font = new Font("Verdana", 11, GraphicsUnit.Pixel)) {
        var size = g.MeasureString(text, font);
        var width = size.Width;
        var height = size.Height;
        PointF pointf = new PointF(RightX - width - 5, point.Y - height - 2);
        g.DrawString(text, font, Pen.Brush, pointf);
      }
    }

    /// <summary>
    /// Traces the drawing into AreaPath with the same geometry DrawLines uses. CloseFigure after
    /// each segment makes the next AddLine start a new figure, so the separate lines are not joined
    /// into one polyline.
    /// </summary>
    protected override void AddDrawElement() {
      if (AreaPath != null) {
        DrawBase((point, point2) => {
          if (this.ContainsDistinctPoints(new List<PointF>() { point, point2 })) {
            if (IsSelected) {
              AreaPath.AddLine(point, point2);
            }

            AreaPath.CloseFigure();
            AddLines(point, point2);
          }
          AddGripElement();
        });
      }
    }

    /// <summary>
    /// Mirrors DrawLines without labels or dashes, adding every line as its own figure.
    /// </summary>
    private void AddLines(PointF p1, PointF p2) {
      float left = Math.Min(p1.X, p2.X);
      if (left > Host.PlotRect.Right)
        return;

      PointF point1, point2;

      point1 = new PointF(left, p1.Y);
      point2 = new PointF(RightX, p1.Y);
      AreaPath.AddLine(point1, point2);
      AreaPath.CloseFigure();

      point1 = new PointF(left, p2.Y);
      point2 = new PointF(RightX, p2.Y);
      AreaPath.AddLine(point1, point2);
      AreaPath.CloseFigure();

      float delta = points[0].Y - points[1].Y;
      foreach (var percent in PercentList) {
        float y = (float)(points[0].Y - delta * percent);

        if (IsInSecondaryViewport(y)) {
          float pixelY = Host.Adjust(new AnchorPoint(new DateTime(), y)).Y;

          AreaPath.AddLine(new PointF(left, pixelY), new PointF(RightX, pixelY));
          AreaPath.CloseFigure();
        }
      }
    }

    /// <summary>
    /// Copies the current state into Adapter: a fresh Points list replaces any earlier one, and the
    /// percents are copied into a new List&lt;float&gt;.
    /// </summary>
    public override void UpdateAdapter() {
      Adapter.Type = this.ToDrawingType();
      Adapter.ColorString = Color.Color.ToSerializableString();
      Adapter.BaseLineWidth = BaseLineWidth;
      Adapter.Points = new List<AnchorPoint>();
      Adapter.Points.Clear();
      points.ForEach(p => Adapter.Points.Add(p));

      Adapter.PercentList = new List<float>();
      Adapter.PercentList.AddRange(PercentList);
      Adapter.IsRightExtension = IsRightExtension;
    }

    /// <summary>
    /// Reverses UpdateAdapter. IsRightExtension is set last so that its change callback, which
    /// reads points through GetRightX, sees the restored anchors.
    /// </summary>
    public override void RestoreFromAdapter() {
      Color = new System.Windows.Media.SolidColorBrush(Adapter.ColorString.ToColor());
      BaseLineWidth = Adapter.BaseLineWidth;
      points.Clear();
      points.AddRange(Adapter.Points);
      PercentList.IsSuspended = true;
      PercentList.Clear();

      foreach (float percent in Adapter.PercentList)
        PercentList.Add(percent);

      PercentList.IsSuspended = false;
      CurrentStatus = ChartDrawing.DrawingStatus.Default;
      IsRightExtension = Adapter.IsRightExtension;
    }

    /// <summary>
    /// Returns the plot's right edge in extension mode; otherwise returns the pixel X of whichever
    /// of the two anchors lies further right.
    /// </summary>
    protected virtual float GetRightX(bool isRightExtension) {
      float rightX;
      if (isRightExtension)
        rightX = Host.PlotRect.Right;
      else {
        PointF p1 = Host.Adjust(points[0]);
        PointF p2 = Host.Adjust(points[1]);

        if (p1.X > p2.X)
          rightX = p1.X;
        else
          rightX = p2.X;
      }

      return rightX;
    }

    /// <summary>
    /// Moves the anchor at gripHolderIndex to ap. The resizeStart flag makes the host hear about
    /// the change only once, on the first call while Resizing. With Ctrl held only the time moves,
    /// and the anchor keeps its price.
    /// </summary>
    public override void Resize(AnchorPoint ap) {
      if (gripHolderIndex != null) {
        if (!resizeStart && CurrentStatus == DrawingStatus.Resizing) {
          Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
          resizeStart = true;
        }

        // Ignores a grip index that lies past the end of points.
        if (points.Count > gripHolderIndex.Value) {
          if (KeyboardHelper.IsCtrlDown) {
            AnchorPoint fixedAnchor = points[gripHolderIndex.Value];
            AnchorPoint newPublicAnchor = new AnchorPoint(ap.X, fixedAnchor.Y);
            points[gripHolderIndex.Value] = newPublicAnchor;
          } else {
            points[gripHolderIndex.Value] = ap;
          }
        }
      }
    }

    /// <summary>
    /// Swaps the two anchors, which reverses the end the levels are measured from. Example: with
    /// anchors 100 and 80, level 0.382 sits at 92.36; after the swap delta is -20 and it sits at
    /// 87.64.
    /// </summary>
    public void ChangePercent() {
      AnchorPoint point = points[0];
      points[0] = points[1];
      points[1] = point;
      Host.DrawAll(UpdateReason.PlotAreaInvalidated);
    }
  }
}
