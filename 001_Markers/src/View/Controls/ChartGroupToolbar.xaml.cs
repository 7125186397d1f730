/*
 * Links a toolbar to whichever ChartGroup is assigned, showing that group's state and passing
 * button, menu and list choices back to it. Assigning ChartGroup swaps event subscriptions, sets
 * the DataContext and copies the group's pointer type, zoom state and active drawing into the
 * controls. From then on, the group's ChartActionChanged and UndoRedoChanged events keep the menu
 * choices, the zoom toggle and the four undo/redo buttons up to date. The constructor fills the
 * drawing, symbol and indicator menus and the interval list once. Drawings and symbols share one
 * click path, and IsSymbol decides which of the two menus owns a DrawingType, so at most one menu
 * shows a choice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Markers.Base;
using Markers.View.Charting;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Resources;
using Markers.View.Charting.UserControls;

namespace Markers.View.Controls
{
    /// <summary>
    /// Interaction logic for ChartGroupToolBar.xaml
    /// </summary>
    public partial class ChartGroupToolBar
    {
        /// <summary>
        /// Backing field for ChartGroup; while it is null the toolbar is hidden, and most handlers
        /// return early.
        /// </summary>
        private ChartGroup chartGroup;
        public ChartGroup ChartGroup
        {
            get { return chartGroup; }
            set
            {
                // Assigning the group that is already set does nothing, so its events are never
                // subscribed twice.
                if (chartGroup != value)
                {
                    // The old group's handlers are removed before the swap; otherwise its events
                    // would keep changing this toolbar's buttons and menus.
                    if (chartGroup != null)
                    {
                        chartGroup.ChartActionChanged -= CurrentActionChanged;
                        chartGroup.UndoRedoChanged -= UndoRedoChanged;
                    }
                    chartGroup = value;
                    // The DataContext follows the group, so XAML bindings read from the new group,
                    // or from null when it is cleared.
                    DataContext = value;
                    if (chartGroup == null)
                    {
                        // Hidden keeps the toolbar's layout space, unlike Collapsed, and the early
                        // return skips subscribing and syncing when there is no group.
                        Visibility = Visibility.Hidden;
                        return;
                    }
                    Visibility = Visibility.Visible;
                    ChartGroup.ChartActionChanged += CurrentActionChanged;
                    ChartGroup.UndoRedoChanged += UndoRedoChanged;

                    // A newly assigned group brings its own pointer type, zoom mode and active
                    // drawing, so the controls are synced from it rather than keeping the previous
                    // group's state.
                    RefreshPointerTypeListSelection(chartGroup.PointerType);
                    SetDefaultZoomingStatus();

                    // Only an active Drawing action has a menu choice to show; the active type is
                    // set on the menu that IsSymbol picks and the other menu is cleared. For
                    // example, a type whose value is 100 lands in symbolsMenu.
                    if (chartGroup.GetActiveChartAction() == ChartPanelAction.Drawing)
                    {
                        var type = chartGroup.GetActiveDrawingType();
                        if (IsSymbol(type))
                        {
                            symbolsMenu.SetChoice(type);
                            drawingsMenu.ResetChoice();
                        }                        
                        else
                        {
                            drawingsMenu.SetChoice(type);
                            symbolsMenu.ResetChoice();
                        }
                    }
                    else
                    {
                        drawingsMenu.ResetChoice();
                        symbolsMenu.ResetChoice();
                    }
                }
            }
        }
        public ChartGroupToolBar()
        {
            // InitializeComponent must run first, because it creates the named controls that the
            // initializers and subscriptions below use.
            InitializeComponent();
            InitializeDrawingsMenuSource();
            InitializeSymbolsMenuSource();
            InitializeIndicatorsMenuSource();
            InitializeIntervals();
            indicatorsMenu.MenuItemClick += IndicatorsMenu_MenuItemClick;
            drawingsMenu.MenuItemClick += DrawingsMenu_MenuItemClick;
            // symbolsMenu uses the same handler as drawingsMenu, because both deliver a
            // DrawingType and SetDrawing sorts out which menu keeps its choice.
            symbolsMenu.MenuItemClick += DrawingsMenu_MenuItemClick;
        }
        /// <summary>
        /// Raised by the group whenever its chart action changes, including changes that do not
        /// start from this toolbar.
        /// </summary>
        private void CurrentActionChanged(object sender, ChartActionEventArgs e)
        {
            // Leaving the Drawing action means no drawing tool is active any more, so neither menu
            // should still look selected.
            if (e.Action != ChartPanelAction.Drawing)
            {
                drawingsMenu.ResetChoice();
                symbolsMenu.ResetChoice();
            }
            
            // Zooming and ZoomingAnimation leave the zoom button as it is. Every other action
            // unchecks it.
            if (e.Action != ChartPanelAction.Zooming && e.Action != ChartPanelAction.ZoomingAnimation)
            {
                zoomingToggleBtn.IsChecked = false;
            }
        }
        private void UndoRedoChanged(object sender, UndoRedoEventArgs e)
        {
            // Chart-drawing and instrument histories are tracked separately; each button is
            // enabled only while its list has at least one entry, so a count of 0 disables it.
            chartDrawingUndoButton.IsEnabled = e.ChartDrawingUndoListCount > 0;
            chartDrawingRedoButton.IsEnabled = e.ChartDrawingRedoListCount > 0;
            instrumentumUndoButton.IsEnabled = e.InstrumentumUndoListCount > 0;
            instrumentumRedoButton.IsEnabled = e.InstrumentumRedoListCount > 0;
        }
        private void DrawingsMenu_MenuItemClick(object sender, object tag)
        {
            // Tags that are not a DrawingType are ignored.
            if (tag is DrawingType) SetDrawing((DrawingType)tag);
        }
        private bool IsSymbol(DrawingType dt)
        {
            // The split between the two menus rests only on the numeric value: 100 or above counts
            // as a symbol, anything below as a drawing, so new DrawingType members must follow
            // this numbering to land in the right menu.
            if ((int)dt >= 100) return true;
            return false;
        }
        private void SetDrawing(DrawingType type)
        {
            // Without a group there is nothing to apply, and the menus are left untouched.
            if (ChartGroup == null) return;
            ChartGroup.SetDrawing(type);
            // DrawingType.Cursor clears both menus. Any other type clears only the menu that does
            // not own it, so at most one menu shows a choice.
            if (type == DrawingType.Cursor)
            {
                drawingsMenu.ResetChoice();
                symbolsMenu.ResetChoice();
            }
            else
            {
                if (IsSymbol(type)) drawingsMenu.ResetChoice();
                else symbolsMenu.ResetChoice();
            }
        }
        private void IndicatorsMenu_MenuItemClick(object sender, object tag)
        {
            // Indicator items carry an IndicatorType tag; any other tag is ignored.
            if (ChartGroup == null) return;
            if (tag is IndicatorType)
            {
                IndicatorType type = (IndicatorType)tag;
                ChartGroup.AddIndicator(type);
            }
        }
        private void ToggleZooming_Click(object sender, RoutedEventArgs e)
        {
            if (ChartGroup == null) return;
            // IsChecked is the toggle's state after the click, passed as a nullable bool.
            ChartGroup.ToggleZooming(zoomingToggleBtn.IsChecked);
        }
        private void ResetZooming_Click(object sender, RoutedEventArgs e)
        {
            if (ChartGroup == null) return;
            // Resetting the zoom is done by having the group invalidate its axes.
            ChartGroup.InvalidateAxes();
        }

        private void SetDefaultZoomingStatus()
        {
            if (ChartGroup != null)
                zoomingToggleBtn.IsChecked = chartGroup.IsInZoomingMode;
        }
        private void PointerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ChartGroup == null) return;
            // Item tags must hold a PointerType and the items must be FrameworkElements, or the
            // casts throw.
            if (e.AddedItems.Count != 0)
            {
                ChartGroup.SetPointer((PointerType)(((FrameworkElement)e.AddedItems[0]).Tag));                
            }
            else (sender as ListBox).SelectedItem = e.RemovedItems[0];
        }
        internal void RefreshPointerTypeListSelection(PointerType pointerType)
        {
            // Linear search: index counts the items before the first one whose Tag matches. For
            // example, a match at the third item selects index 2. An empty list is left alone.
            if (pointerTypesList.HasItems)
            {
                int index = 0;
                foreach (var item in pointerTypesList.Items)
                {
                    if ((PointerType)((FrameworkElement)item).Tag == pointerType)
                        break;
                    index++;
                }
                pointerTypesList.SelectedIndex = index;
            }
        }
        /// <summary>
        /// Resetting drawings is the same as choosing DrawingType.Cursor, which also clears both menu
        /// choices.
        /// </summary>
        private void ResetDrawings_Click(object sender, RoutedEventArgs e)
        {
            SetDrawing(DrawingType.Cursor);
        }
        private void InitializeDrawingsMenuSource()
        {
            // The Gann and Fibonacci submenus are built first so that they can be attached as
            // children of their group items; the order of the Add calls is the order shown in the
            // menu.
            List<MarkersMenu.MenuItemSource> menus = new List<MarkersMenu.MenuItemSource>();
            List<MarkersMenu.MenuItemSource> gannsMenu = new List<MarkersMenu.MenuItemSource>();
            List<MarkersMenu.MenuItemSource> retracementsMenu = new List<MarkersMenu.MenuItemSource>();
            gannsMenu.Add(GetMenuItemSource(DrawingType.GannSquare, GraphicsResourcesHelper.GannSquare));
            gannsMenu.Add(GetMenuItemSource(DrawingType.GannFan, GraphicsResourcesHelper.GannFan));
            gannsMenu.Add(GetMenuItemSource(DrawingType.GannCenter, GraphicsResourcesHelper.GannCenter));
            gannsMenu.Add(GetMenuItemSource(DrawingType.FastTrendlines, GraphicsResourcesHelper.FastTrendLines));
            gannsMenu.Add(GetMenuItemSource(DrawingType.TrueTrendline, GraphicsResourcesHelper.TrueTrendLine));
            gannsMenu.Add(GetMenuItemSource(DrawingType.GannForecaster, GraphicsResourcesHelper.GannForecaster));
            gannsMenu.Add(GetMenuItemSource(DrawingType.GannTimer, GraphicsResourcesHelper.GannTimer));
            retracementsMenu.Add(GetMenuItemSource(DrawingType.Fibonacci, GraphicsResourcesHelper.Fibo));
            retracementsMenu.Add(GetMenuItemSource(DrawingType.FibonacciVertical, GraphicsResourcesHelper.VertFibo));
            retracementsMenu.Add(GetMenuItemSource(DrawingType.FibonacciFan, GraphicsResourcesHelper.FiboFan));
            retracementsMenu.Add(GetMenuItemSource(DrawingType.FibonacciArcs, GraphicsResourcesHelper.FiboArcs));
            retracementsMenu.Add(GetMenuItemSource(DrawingType.FibonacciExtension, GraphicsResourcesHelper.FiboExt));
            retracementsMenu.Add(GetMenuItemSource(DrawingType.FibonacciTimes, GraphicsResourcesHelper.FiboTime));
            menus.Add(GetMenuItemSource(DrawingType.Line, GraphicsResourcesHelper.Line));
            menus.Add(GetMenuItemSource(DrawingType.Channel, GraphicsResourcesHelper.Channel));
            menus.Add(GetMenuItemSource(DrawingType.HorizontalLine, GraphicsResourcesHelper.HorizLine));
            menus.Add(GetMenuItemSource(DrawingType.VerticalLine, GraphicsResourcesHelper.VertLine));
            menus.Add(GetMenuItemSource(DrawingType.HorizontalParallel, GraphicsResourcesHelper.HorizPar));
            menus.Add(GetMenuItemSource(DrawingType.VerticalParallel, GraphicsResourcesHelper.VertPar));
            menus.Add(GetMenuItemSource(DrawingType.RectangleM, GraphicsResourcesHelper.Rect));
            menus.Add(GetMenuItemSource(DrawingType.Triangle, GraphicsResourcesHelper.Triangle));
            menus.Add(GetMenuItemSource(DrawingType.Ellipse, GraphicsResourcesHelper.Ellipsis));
            menus.Add(GetMenuItemSource(DrawingType.SemiEllipse, GraphicsResourcesHelper.SemiEllipsis));
            // FibonacciGroup is a parent item with no image whose children are the Fibonacci tools.
            menus.Add(new MarkersMenu.MenuItemSource(DrawingType.FibonacciGroup, DrawingType.FibonacciGroup.FriendlyName(), null, retracementsMenu));
            menus.Add(GetMenuItemSource(DrawingType.APitchfork, GraphicsResourcesHelper.APitchfork));
            menus.Add(GetMenuItemSource(DrawingType.Cycles, GraphicsResourcesHelper.Cycles));
            menus.Add(GetMenuItemSource(DrawingType.TargetPrice, GraphicsResourcesHelper.TargetPrice));
            menus.Add(GetMenuItemSource(DrawingType.HVEA, GraphicsResourcesHelper.Hvea));
            menus.Add(GetMenuItemSource(DrawingType.HVTA, GraphicsResourcesHelper.Hvta));
            menus.Add(GetMenuItemSource(DrawingType.HorizontalLines, GraphicsResourcesHelper.HorizontalLines));
            // GannGroup is a parent item with no image whose children are the Gann tools.
            menus.Add(new MarkersMenu.MenuItemSource(DrawingType.GannGroup, DrawingType.GannGroup.FriendlyName(), null, gannsMenu));
            menus.Add(GetMenuItemSource(DrawingType.Text, GraphicsResourcesHelper.Text));
            // Assigning ItemsSource once here fixes the menu contents for the toolbar's lifetime.
            drawingsMenu.ItemsSource = menus;
        }
        /// <summary>
        /// Icon and Bitmap resources are converted to a WPF Image and then passed to the overload
        /// that builds the item.
        /// </summary>
        private MarkersMenu.MenuItemSource GetMenuItemSource(DrawingType type, Icon icon, bool namedItem = true)
        {
            return GetMenuItemSource(type, icon.ToImage(), namedItem);
        }
        private MarkersMenu.MenuItemSource GetMenuItemSource(DrawingType type, Bitmap bmp, bool namedItem = true)
        {
            return GetMenuItemSource(type, bmp.ToImage(), namedItem);
        }
        private MarkersMenu.MenuItemSource GetMenuItemSource(DrawingType type, System.Windows.Controls.Image image, bool namedItem)
        {
            // With namedItem false the label is an empty string, so the item shows only its image.
            return new MarkersMenu.MenuItemSource(type, namedItem ? type.FriendlyName() : String.Empty, image, null);
        }
        private MarkersMenu.MenuItemSource GetMenuItemSource(IndicatorType type)
        {
            // Indicator items have a text label only, with no image and no children.
            return new MarkersMenu.MenuItemSource(type, type.FriendlyName(), null, null);
        }
        private void InitializeSymbolsMenuSource()
        {
            // Symbol items are unnamed (namedItem false), so the symbols menu shows images only.
            List<MarkersMenu.MenuItemSource> menus = new List<MarkersMenu.MenuItemSource>();
            menus.Add(GetMenuItemSource(DrawingType.Num0, GraphicsResourcesHelper.Num0, false));
            menus.Add(GetMenuItemSource(DrawingType.Num1, GraphicsResourcesHelper.Num1, false));
            menus.Add(GetMenuItemSource(DrawingType.Num2, GraphicsResourcesHelper.Num2, false));
            menus.Add(GetMenuItemSource(DrawingType.Num3, GraphicsResourcesHelper.Num3, false));
            menus.Add(GetMenuItemSource(DrawingType.Num4, GraphicsResourcesHelper.Num4, false));
            menus.Add(GetMenuItemSource(DrawingType.Num5, GraphicsResourcesHelper.Num5, false));
            menus.Add(GetMenuItemSource(DrawingType.Num6, GraphicsResourcesHelper.Num6, false));
            menus.Add(GetMenuItemSource(DrawingType.Num7, GraphicsResourcesHelper.Num7, false));
            menus.Add(GetMenuItemSource(DrawingType.Num8, GraphicsResourcesHelper.Num8, false));
            menus.Add(GetMenuItemSource(DrawingType.Num9, GraphicsResourcesHelper.Num9, false));
            //arrows
            menus.Add(GetMenuItemSource(DrawingType.ArrowLeft, GraphicsResourcesHelper.ArrowLeft, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowRight, GraphicsResourcesHelper.ArrowRight, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowUp, GraphicsResourcesHelper.ArrowUp, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowDown, GraphicsResourcesHelper.ArrowDown, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowLeftUp, GraphicsResourcesHelper.ArrowLeftUp, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowRightUp, GraphicsResourcesHelper.ArrowRightUp, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowRightDown, GraphicsResourcesHelper.ArrowRightDown, false));
            menus.Add(GetMenuItemSource(DrawingType.ArrowLeftDown, GraphicsResourcesHelper.ArrowLeftDown, false));
            //bulls and bears
            menus.Add(GetMenuItemSource(DrawingType.Bull, GraphicsResourcesHelper.Bull, false));
            menus.Add(GetMenuItemSource(DrawingType.Bear, GraphicsResourcesHelper.Bear, false));

            symbolsMenu.ItemsSource = menus;
        }

        private void InitializeIndicatorsMenuSource()
        {
            List<MarkersMenu.MenuItemSource> menus = new List<MarkersMenu.MenuItemSource>();
            // Every IndicatorType value gets an entry, in the order Enum.GetValues returns them,
            // which is by numeric value; a new enum member appears in the menu without further
            // changes.
            foreach (IndicatorType type in Enum.GetValues(typeof(IndicatorType)).Cast<IndicatorType>())
            {
                menus.Add(GetMenuItemSource(type));
            }
            indicatorsMenu.ItemsSource = menus;
        }

        private void InitializeIntervals()
        {
            // Maps each interval to its display name, and the list binds to these key/value pairs.
            Dictionary<Interval, string> iset = new Dictionary<Interval, string>();
            var inter = ((Interval[]) Enum.GetValues(typeof (Interval))).ToList();
            // Interval.Intraday (the obsolete placeholder) is removed, so it can never be chosen.
            inter.Remove(Interval.Intraday);
            foreach (var i in inter)
            {
                iset.Add(i, i.FriendlyName());
            }
            intervalsList.ItemsSource = iset;
            // Daily is the interval selected when the toolbar is created.
            intervalsList.SelectedValue = Interval.Daily;
        }

        private void UndoButton_Click(object sender, RoutedEventArgs e)
        {
            // Undoes the last change in the chart-drawing history; UndoRedoChanged then updates
            // the enabled state of the buttons.
            ChartGroup.ChartDrawingUndo();
        }

        private void RedoButton_Click(object sender, RoutedEventArgs e)
        {
            // Redoes the next entry in the chart-drawing history, kept separate from the
            // instrument history.
            ChartGroup.ChartDrawingRedo();
        }

        private void UndoInstrumentumButton_Click(object sender, RoutedEventArgs e)
        {
            // Undo and redo for the instrument history, matching the instrument counts used in
            // UndoRedoChanged.
            ChartGroup.InstrumentUndo();
        }

        private void RedoInstrumentumButton_Click(object sender, RoutedEventArgs e)
        {
            ChartGroup.InstrumentRedo();
        }
    }
}
