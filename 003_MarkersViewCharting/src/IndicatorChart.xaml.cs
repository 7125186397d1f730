/*
 * Wraps one StandalonePanel in a chart card. Assigning Panel puts the panel into LayoutRoot, binds
 * the indicator and selection badges to the panel's properties, and copies its Scales into
 * ValueScales, whose change shows or hides the ScalesInfo marker. Suspend, Restore, drawing
 * cleanup, axis invalidation and persistence are all passed on to the current Panel, so Panel must
 * be set before they are called. The close button removes the chart from its IndicatorGroup, or
 * from its parent layout panel when it has no group, and then detaches the panel from its main
 * axis. Persistence uses a nested adapter that holds the panel's adapter and the chart's position.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using Markers.View.Charting.Panels;
using Markers.Persistency;

namespace Markers.View.Charting
{
    public partial class IndicatorChart : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to 1. Any other value shows ScalesInfo, through OnValueScalesChanged.
        /// </summary>
        public static readonly DependencyProperty ValueScalesProperty =
            DependencyProperty.Register("ValueScales", typeof(int), typeof(IndicatorChart),
                new UIPropertyMetadata(1, OnValueScalesPropertyChanged));

        [Category("Markers Settings")]
        public int ValueScales
        {
            get { return (int)GetValue(ValueScalesProperty); }
            set { SetValue(ValueScalesProperty, value); }
        }

        
        /// <summary>
        /// Each change swaps the hosted panel and its bindings in OnPanelChanged; null leaves the
        /// chart without a panel.
        /// </summary>
        public static readonly DependencyProperty PanelProperty =
            DependencyProperty.Register("Panel", typeof(StandalonePanel), typeof(IndicatorChart),
                new UIPropertyMetadata(null, OnPanelPropertyChanged));

        [Category("Markers Settings")]
        public StandalonePanel Panel
        {
            get { return (StandalonePanel)GetValue(PanelProperty); }
            set { SetValue(PanelProperty, value); }
        }

        #endregion Dependency Properties

        #region Protected Members

        /// <summary>
        /// The owning group, or null for a chart placed straight in a layout panel; it decides how
        /// CloseBtn_Click removes the chart.
        /// </summary>
        protected IndicatorGroup parentGroup = null;

        #endregion Protected Members

        #region Constructor

        public IndicatorChart(IndicatorGroup parentGroup = null)
        {
            InitializeComponent();
            
            if (parentGroup != null)
            {
                this.parentGroup = parentGroup;
            }

            // Starts with an empty adapter, so the Adapter property is never null right after
            // construction.
            Adapter = new PersistencyAdapter();
        }

        #endregion Constructor

        #region Events Handlers

        private static void OnValueScalesPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as IndicatorChart).OnValueScalesChanged((int)e.NewValue);
        }

        private static void OnPanelPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as IndicatorChart).OnPanelChanged((StandalonePanel)e.OldValue, (StandalonePanel)e.NewValue);
        }

        #endregion Events Handlers

        #region Methods
        
        /// <summary>
        /// This and Restore pass the call on to the hosted panel, so Panel must be set or a
        /// NullReferenceException follows.
        /// </summary>
        protected internal void Suspend()
        {
            Panel.Suspend();
        }

        protected internal void Restore()
        {
            Panel.Restore();
        }

        #endregion Methods

        #region Sub-Methods

        private void OnValueScalesChanged(int newValue)
        {
            // Scales 1 hides ScalesInfo, while 2 or 0 shows it. Hidden rather than Collapsed keeps
            // the marker's layout space.
            UpdateScalesInfo(newValue != 1);
        }

        private void OnPanelChanged(StandalonePanel oldValue, StandalonePanel newValue)
        {
            if (oldValue != null)
            {
                // The old panel comes out first, so LayoutRoot never holds two panels when one
                // replaces another.
                this.LayoutRoot.Children.Remove(oldValue);
                SelectionBadge.DataContext = null;
            }
            if (newValue != null)
            {
                newValue.BorderThickness = new Thickness(0);
                // Index 0 makes the panel the first of LayoutRoot's children, so elements that
                // come after it in the markup draw over it.
                this.LayoutRoot.Children.Insert(0, newValue);

                // Binding 
                IndicatorBadge.SetBinding(FrameworkElement.DataContextProperty,
                    new Binding(StandalonePanel.IndicatorProperty.Name) { Source = newValue, Mode = BindingMode.OneWay });
                // One-way bindings with the panel as Source make the badges follow the panel's
                // Indicator, MultiBadgeContext and IsSelectionBadgeVisible values.
                SelectionBadge.SetBinding(FrameworkElement.DataContextProperty,
                    new Binding(StandalonePanel.MultiBadgeContextProperty.Name) { Source = newValue, Mode = BindingMode.OneWay });
                SelectionBadge.SetBinding(UIElement.VisibilityProperty,
                    new Binding(StandalonePanel.IsSelectionBadgeVisibleProperty.Name) { Source = newValue, Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter() });

                // Copying Scales here fires OnValueScalesChanged, so ScalesInfo matches the new
                // panel.
                ValueScales = newValue.Scales;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no group, the chart takes its Parent to be a Panel and removes itself from that
            // panel's Children; with a group, the group does the removal.
            if(parentGroup == null)
            {
                ((this.Parent as System.Windows.Controls.Panel).Children as UIElementCollection).Remove(this);
            }
            else
            {
                parentGroup.RemoveIndicator(this);
            }
            
            // The panel is detached only when it is attached to a main axis. Setting Panel to null
            // then runs OnPanelChanged, which takes the panel out of LayoutRoot and clears the
            // selection badge.
            if(Panel != null && Panel.MainAxis != null)
            {
                Panel.MainAxis.Unsubscribe(Panel);
                Panel.MainAxis = null;
                Panel.Indicator = null;
                Panel = null;
            }
        }

        private void UpdateScalesInfo(bool isShown)
        {
            ScalesInfo.Visibility = (isShown ? Visibility.Visible : Visibility.Hidden);
        }

        #endregion Sub-Methods

        #region Persistency
        
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        [XmlType(TypeName = "IndicatorChartAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public StandalonePanel.PersistencyAdapter Panel { get; set; }
            [SerializationTarget]
            public double ChartHeight { get; set; }
            [SerializationTarget]
            public int Position { get; set; }
        }
        /// <summary>
        /// Refreshes the panel's own adapter first and then stores it with the given position;
        /// Panel must be set.
        /// </summary>
        public void UpdateAdapter(int position)
        {
            if (Adapter == null)
            {
                Adapter = new PersistencyAdapter();
            }
            Panel.UpdateAdapter();
            
            Adapter.Panel = Panel.Adapter;
            Adapter.Position = position;
        }

        /// <summary>
        /// Builds a new adapter and leaves the stored Adapter as it was.
        /// </summary>
        public PersistencyAdapter CreateAdapter(int position)
        {
            return new PersistencyAdapter
            {
                Panel = Panel.CreateAdapter(),
                Position = position,
            };
        }

        /// <summary>
        /// Order matters: the saved panel adapter is handed back before the panel restores from it.
        /// Adapter and Panel must both be set.
        /// </summary>
        public void RestoreFromAdapter()
        {
            Panel.Adapter = Adapter.Panel;
            Panel.RestoreFromAdapter();
        }


        #endregion Persistency

        #region PanelJob

        internal void DeleteAllChartDrawing()
        {
            Panel.DeleteAllChartDrawing();
        }

        /// <summary>
        /// Passes resetViewport through and always sends false as the panel's second argument.
        /// </summary>
        public void InvalidateAxes(bool resetViewport = false)
        {
            Panel.InvalidateAxes(resetViewport, false);
        }

        internal void DeselectSelectedElements()
        {
            Panel.DeselectSelectedElements();
        }

        #endregion PanelJob
    }
    
}
