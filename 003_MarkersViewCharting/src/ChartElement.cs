/*
 * Base class for elements plotted on a ChartPanel. It keeps the element's color and line width in
 * a set of GDI+ pens, tracks hover and selection state against the host, and builds a cached
 * hit-test area from the outline a subclass supplies. Derived classes add geometry in
 * AddDrawElement and paint in Draw; the base Draw discards the cached GraphicsPath and Region, so
 * the next HitTest rebuilds them from current geometry. Most setters end by asking the host to
 * redraw. Changes to a ChartDrawing outside its Setup status are reported to the host before they
 * take effect. Color and line width are saved and restored through a nested persistency adapter.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Markers.Persistency;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Pen = System.Drawing.Pen;

namespace Markers.View.Charting
{
    public abstract class ChartElement : DependencyObject, IPersistencyAdapterProvider<ChartElement.PersistencyAdapter>
    {
        #region Fields
        /// <summary>
        /// The default is a green brush, but WPF does not raise the changed callback for a metadata
        /// default, so the pens stay black until Color is assigned.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color"
                                                                                               , typeof (
                                                                                                     SolidColorBrush)
                                                                                               , typeof (ChartElement)
                                                                                               , new UIPropertyMetadata(
                                                                                                     new SolidColorBrush(
                                                                                                         Colors.Green),
                                                                                                     OnColorPropertyChanged,
                                                                                                     OnCoerceColorProperty));

        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof (string)
                                                                                             , typeof (ChartElement)
                                                                                             , new UIPropertyMetadata(
                                                                                                   string.Empty));

        /// <summary>
        /// Width added to the base width for the selection pen: a base of 1 gives a 2-wide
        /// selection line.
        /// </summary>
        protected const int LineWidthBonusSelection = 1;
        /// <summary>
        /// Extra width for the hover highlight pen: with a base width of 3 the hit-test pen becomes
        /// 7 wide.
        /// </summary>
        protected const int LineWidthBonusHitTest = 4;
        /// <summary>
        /// Semi-transparent color (alpha 100 of 255) used for the hover highlight.
        /// </summary>
        protected static readonly System.Drawing.Color HitTestColor = System.Drawing.Color.FromArgb(100, 255, 165, 0);
        protected bool isHitTested;
        protected bool isSelected;
        protected Pen hitTestPen = new Pen(HitTestColor, LineWidthBonusHitTest);
        protected Pen selectionPen;
        /// <summary>
        /// Invisible 8-wide pen used only to widen the hit-test outline, giving a band about 4
        /// pixels to each side of a thin line.
        /// </summary>
        protected Pen areaPen = new Pen(System.Drawing.Color.Transparent, 8);
        protected Pen defaultPen;
        /// <summary>
        /// Backing field for BaseLineWidth; the constructor sets it to 1.
        /// </summary>
        float baseLineWidth;
        #endregion Fields
        #region Properties

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        public bool IsHitTested
        {
            get { return isHitTested; }
            set
            {
                if (isHitTested != value)
                {
                    isHitTested = value;
                    // The upper layer is repainted only while the main axis pointer is in Play
                    // mode; otherwise the flag changes without a redraw.
                    if (Host.MainAxis.CurrentPointerType == PointerType.Play) Host.DrawUpperLayer();
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    if (value)
                    {
                        // Selecting replaces the previous selection, except when Control is held
                        // and this element is a ChartDrawing; then the earlier selection stays
                        // selected. Deselecting the previous element runs its own setter, which
                        // redraws and clears Host.SelectedElement before this element takes the
                        // slot.
                        if (Keyboard.Modifiers != ModifierKeys.Control || !(this is ChartDrawing))
                        {
                            if (Host.SelectedElement != null)
                            {
                                Host.SelectedElement.IsSelected = false;
                            }
                        }
                        Host.SelectedElement = this;
                        Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                    }
                    else
                    {
                        // Deselection clears the host's single selection and drops a drawing from
                        // the multi-selection list before the element is passed back through
                        // AddChartElement.
                        Host.SelectedElement = null;
                        if(this is ChartDrawing)
                        {
                            Host.SelectedChartDrawings.Remove(this as ChartDrawing);
                        }
                        Host.AddChartElement(this);
                        Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                    }
                }
            }
        }

        [Category("Markers Settings")]
        public SolidColorBrush Color
        {
            get { return (SolidColorBrush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        static void OnColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ChartElement).OnColorChanged(e.NewValue as SolidColorBrush);
        }

        /// <summary>
        /// Runs on every Color assignment before the value is stored. It never alters the value; it
        /// only reports a Change for drawings past Setup.
        /// </summary>
        static object OnCoerceColorProperty(DependencyObject source, object value)
        {
            if (source is ChartDrawing && (source as ChartDrawing).CurrentStatus != ChartDrawing.DrawingStatus.Setup)
            {
                (source as ChartDrawing).Host.ChartElementChanged(source as ChartDrawing, ChartDrawingOperationType.Change);
            }
            return value;
        }

        /// <summary>
        /// Null brushes are ignored. The new color goes onto the default and selection pens only
        /// (the hit-test pen keeps its own color), is pushed to the element's group, and the plot
        /// area is redrawn.
        /// </summary>
        void OnColorChanged(SolidColorBrush value)
        {
            if (value != null)
            {
                var color = value.Color.ToDrawingColor();
                defaultPen.Color = color;
                selectionPen.Color = color;
                Host.SetColorOnGroup(value, this);
                Host.DrawAll(UpdateReason.PlotAreaInvalidated);
            }
        }

        [Category("Markers Settings")]
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        protected RectangleF AvailablePlotRect
        {
            // With no host, an empty 0×0 rectangle is returned instead of throwing.
            get { return Host == null ? new RectangleF(0,0,0,0) : Host.PlotRect; }
        }
        public Cursor Cursor { get; protected set; }

        public ChartPanel Host { get; protected set; }

        public Pen HitTestPen
        {
            get { return hitTestPen; }
            protected set
            {
                if (hitTestPen != value)
                {
                    hitTestPen = value;
                    // The pen setters compare by reference, so assigning the same Pen instance
                    // again does not trigger a redraw.
                    Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        public Pen SelectionPen
        {
            get { return selectionPen; }
            protected set
            {
                if (selectionPen != value)
                {
                    selectionPen = value;
                    Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        public Pen Pen
        {
            get { return defaultPen; }
            protected set
            {
                if (defaultPen != value)
                {
                    defaultPen = value;
                    Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        public virtual float BaseLineWidth
        {
            get { return baseLineWidth; }
            set
            {
                if (baseLineWidth != value)
                {
                    // The change is reported before the new width is stored, so the host sees the
                    // element while it still has the old width.
                    if((this is ChartDrawing) && (this as ChartDrawing).CurrentStatus != ChartDrawing.DrawingStatus.Setup)
                    {
                        Host.ChartElementChanged(this as ChartDrawing, ChartDrawingOperationType.Change);
                    }
                    baseLineWidth = value;
                    // Keeps the three pens in step: a base width of 2 gives default 2, hit-test 6
                    // and selection 3.
                    defaultPen.Width = value;
                    hitTestPen.Width = value + LineWidthBonusHitTest;
                    selectionPen.Width = value + LineWidthBonusSelection;
                    Host.SetBaseLineWidthOnGroup(value, this);
                    Host.DrawAll(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        public GraphicsPath AreaPath { get; protected set; }
        public Region AreaRegion { get; protected set; }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// The host is needed before any setter runs, because most setters call into it. The pens
        /// start black at width 1 (selection 2); Color is not assigned here.
        /// </summary>
        public ChartElement(ChartPanel host)
        {
            Adapter = new PersistencyAdapter();
            Host = host;
            baseLineWidth = 1;
            defaultPen = new Pen(System.Drawing.Color.Black, baseLineWidth);
            selectionPen = new Pen(System.Drawing.Color.Black, baseLineWidth + LineWidthBonusSelection);
        }

        #endregion

        public abstract void OnMouseMove(MouseEventArgs e);
        public abstract void OnMouseDown(MouseEventArgs e);
        public abstract void OnMouseUp(MouseButtonEventArgs e);
        public abstract void OnMouseLeave(MouseEventArgs e);
        public abstract void OnMouseEnter(MouseEventArgs e);
        protected abstract void AddDrawElement();

        public virtual void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            // Dropping the cached hit area on every draw keeps HitTest in line with what was last
            // painted, since geometry may move between draws.
            ReleaseResources();
        }

        public virtual void DrawHitTest(Graphics g)
        {
        }

        public virtual void DrawGroupSelection(Graphics g)
        {
        }

        protected void ReleaseResources()
        {
            if (AreaPath != null)
            {
                AreaPath.Dispose();
                AreaPath = null;
            }
            if (AreaRegion != null)
            {
                AreaRegion.Dispose();
                AreaRegion = null;
            }
        }

        public virtual bool HitTest(PointF pointF)
        {
            if (PointInObject(pointF))
                return true;
            return false;
        }

        /// <summary>
        /// Builds the hit area lazily, then tests the widened Region when one exists. With fewer
        /// than two points no Region is made and the raw, unwidened path is tested; an empty path
        /// never matches.
        /// </summary>
        protected virtual bool PointInObject(PointF pointF)
        {
            CreateObjects();
            if (AreaRegion != null)
                return AreaRegion.IsVisible(pointF);
            return AreaPath.IsVisible(pointF);
        }



        void CreateObjects()
        {
            // A non-null AreaPath means the cache is current; only ReleaseResources forces a
            // rebuild.
            if (AreaPath != null) return;
            
            AreaPath = new GraphicsPath();
            // Subclasses append their outline to the new AreaPath here, so it is already non-null
            // when AddDrawElement runs.
            AddDrawElement();
            if(AreaPath.PointCount < 2) return;
            AreaPath.Widen(areaPen);
            AreaRegion = new Region(AreaPath);
        }

        public virtual void OnDoubleClick(MouseEventArgs e)
        {
        }


        #region Persistency function

        /// <summary>
        /// Writes into the existing Adapter, whereas CreateAdapter returns a fresh one and leaves
        /// Adapter untouched.
        /// </summary>
        public virtual void UpdateAdapter()
        {
            Adapter.ColorString = Color.Color.ToSerializableString();
            Adapter.BaseLineWidth = BaseLineWidth;
        }

        public virtual PersistencyAdapter CreateAdapter()
        {
            return new PersistencyAdapter() {ColorString = Color.Color.ToSerializableString(), BaseLineWidth = BaseLineWidth};
        }

        /// <summary>
        /// Goes through the public setters, so restoring also updates the pens, propagates to the
        /// group, redraws, and for drawings past Setup reports changes to the host.
        /// </summary>
        public virtual void RestoreFromAdapter()
        {
            Color = new SolidColorBrush(Adapter.ColorString.ToColor());
            BaseLineWidth = Adapter.BaseLineWidth;
        }

        #endregion Persistency function
        /// <summary>
        /// Gives this nested adapter its own XML type name; MarkerLine's nested adapter, also
        /// called PersistencyAdapter, uses a different one.
        /// </summary>
        [System.Xml.Serialization.XmlType(TypeName = "ChartElementAdapter")]
        public class PersistencyAdapter : Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public string ColorString { get; set; }

            [SerializationTarget]
            public float BaseLineWidth { get; set; }
        }
    }
}
