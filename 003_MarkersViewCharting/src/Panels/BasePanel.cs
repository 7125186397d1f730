/*
 * Hosts a canvas of stacked drawing layers inside a one-pixel black border and routes resize,
 * background, pointer and focus events to redraws that subclasses implement. The default layer is
 * added before the pointer layer, so pointer drawing sits above the plot. A resize, or resuming
 * from suspended drawing, calls DrawAll, while a pointer move calls only DrawUpperLayer. Restore
 * resizes the layers to the panel's current size after Suspend and redraws everything.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using PointF = System.Drawing.PointF;
using UserControl = System.Windows.Controls.UserControl;

namespace Markers.View.Charting.Panels
{
    public abstract class BasePanel : Border, IPersistencyAdapterProvider<BasePanel.PersistencyAdapter>
    {
        protected readonly Canvas Canvas = new Canvas();
        protected readonly Layer DefaultLayer = new Layer();
        protected readonly Layer PointerLayer = new Layer();
        private PointF pointerPos;

        public BasePanel()
        {
            Adapter = new PersistencyAdapter();
            // The property's default colour raises no change callback, so bgColor is set here to
            // match the white default.
            bgColor = System.Drawing.Color.White;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Black;
            Child = Canvas;
            AddLayer(DefaultLayer);
            AddLayer(PointerLayer);

            Canvas.SizeChanged += PanelSizeChanged;
        }

        /// <summary>
        /// Setting an equal value does nothing. A change triggers OnPointerPositionChanged, which
        /// by default redraws only the upper layer.
        /// </summary>
        public PointF PointerPosition
        {
            get { return pointerPos; }
            protected set
            {
                if (pointerPos != value)
                {
                    pointerPos = value;
                    OnPointerPositionChanged();
                }
            }
        }

        protected virtual void OnPointerPositionChanged()
        {
            DrawUpperLayer();
        }

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(Color), typeof(BasePanel),
                                        new UIPropertyMetadata(Colors.White, OnBackgroundColorPropertyChanged));

        [Category("Markers Settings")]
        public Color BackgroundColor
        {
            get { return (Color) GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        private static void OnBackgroundColorPropertyChanged(DependencyObject source,
                                                             DependencyPropertyChangedEventArgs e)
        {
            (source as BasePanel).OnBackgroundColorChanged((Color) e.NewValue);
        }

        /// <summary>
        /// Keeps the WPF canvas background and the GDI copy in bgColor in step, then redraws the
        /// default layer.
        /// </summary>
        private void OnBackgroundColorChanged(Color value)
        {
            Canvas.Background = new SolidColorBrush(value);
            bgColor = value.ToDrawingColor();
            DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
        }

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        public abstract void DrawAll(UpdateReason reason);

        internal abstract void DrawDefaultLayer(UpdateReason reason);

        public abstract void DrawUpperLayer();

        public abstract void UpdateAdapter();
        public abstract void RestoreFromAdapter();

        protected internal System.Drawing.Color bgColor;

        /// <summary>
        /// A WPF element can have only one parent, so adding a layer already on the canvas would
        /// throw. The Contains checks make add, insert and remove do nothing when the layer is
        /// already in the wanted state.
        /// </summary>
        protected void AddLayer(Layer layer)
        {
            if (!Canvas.Children.Contains(layer))
                Canvas.Children.Add(layer);
        }

        protected internal void InsertLayer(int index, Layer layer)
        {
            if (!Canvas.Children.Contains(layer))
                Canvas.Children.Insert(index, layer);
        }

        protected void RemoveLayer(Layer layer)
        {
            if (Canvas.Children.Contains(layer))
                Canvas.Children.Remove(layer);
        }

        private bool isDrawingSuspended;

        /// <summary>
        /// Only a change to false triggers a redraw, with PlotAreaResized as the reason; suspending
        /// draws nothing.
        /// </summary>
        public bool IsDrawingSuspended
        {
            get { return isDrawingSuspended; }
            set
            {
                if (isDrawingSuspended != value)
                {
                    isDrawingSuspended = value;
                    if (!value)
                        DrawAll(UpdateReason.PlotAreaResized);
                }
            }
        }

        /// <summary>
        /// The layers take the canvas's new size, truncated to whole pixels, before the full
        /// redraw.
        /// </summary>
        private void PanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeLayers((int) e.NewSize.Width, (int) e.NewSize.Height);
            DrawAll(UpdateReason.PlotAreaResized);
        }

        protected virtual void ResizeLayers(int width, int height)
        {
            DefaultLayer.Resize(width, height);
            PointerLayer.Resize(width, height);
        }

        protected internal void Suspend()
        {
            DefaultLayer.Suspend();
            PointerLayer.Suspend();
        }

        protected internal void Restore()
        {
            int width = (int) ActualWidth;
            int height = (int) ActualHeight;

            DefaultLayer.Restore(width, height);
            PointerLayer.Restore(width, height);
            DrawAll(UpdateReason.PlotAreaResized);
        }

        public virtual void BasePanelKeyUp(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Key events go to the overridable hooks instead of the Border's own handling.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            BasePanelKeyUp(e);
        }

        public virtual void BasePanelKeyDown(KeyEventArgs e)
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            BasePanelKeyDown(e);
        }

        /// <summary>
        /// Clicking makes this panel the focused element in the main window's focus scope, so later
        /// key presses can be routed to it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            FocusManager.SetFocusedElement(System.Windows.Application.Current.MainWindow, this);
        }

        /// <summary>
        /// Gives the adapter its own XML type name, distinct from the base adapter class of the
        /// same name.
        /// </summary>
        [System.Xml.Serialization.XmlType(TypeName = "BasePanelAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            public PersistencyAdapter() { }
        }
    }
}
