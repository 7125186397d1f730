// Stands in for the containers of the docking library Divelements.SandDock: WindowGroup (windows shown as
// tabs), SplitContainer (groups and split containers side by side) and DocumentContainer (the document area).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Divelements.SandDock
{
    /// <summary>
    /// Holds windows as the items of a TabControl: each gets a generated TabItem whose Header is the window's
    /// TabText, so TabItem styles (implicit, or the group's ItemContainerStyle) shape the tabs. All windows
    /// stay in the PART_WindowHost of the template; only the selected one is visible.
    /// </summary>
    public class WindowGroup : TabControl
    {
        private Panel host;
        private bool suppressActivation;

        static WindowGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowGroup), new FrameworkPropertyMetadata(typeof(WindowGroup)));
        }

        public DockableWindow SelectedWindow
        {
            get { return SelectedItem as DockableWindow; }
            set { SelectedItem = value; }
        }

        internal IEnumerable<DockableWindow> Windows
        {
            get { return Items.OfType<DockableWindow>(); }
        }

        /// <summary>The nearest DockSite above the group.</summary>
        internal DockSite Site
        {
            get
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                while (parent != null && !(parent is DockSite))
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
                return parent as DockSite;
            }
        }

        internal void AddWindow(DockableWindow window, bool select)
        {
            suppressActivation = true;
            try
            {
                if (!Items.Contains(window))
                {
                    Items.Add(window);
                }
                if (select || SelectedItem == null)
                {
                    SelectedItem = window;
                }
            }
            finally
            {
                suppressActivation = false;
            }
        }

        internal void RemoveWindow(DockableWindow window)
        {
            suppressActivation = true;
            try
            {
                int index = Items.IndexOf(window);
                Items.Remove(window);
                if (SelectedItem == null && Items.Count > 0)
                {
                    SelectedIndex = Math.Min(index, Items.Count - 1);
                }
            }
            finally
            {
                suppressActivation = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (host != null)
            {
                host.Children.Clear();
            }
            host = GetTemplateChild("PART_WindowHost") as Panel;
            ButtonBase close = GetTemplateChild("PART_CloseButton") as ButtonBase;
            if (close != null)
            {
                close.Click += (sender, e) =>
                {
                    e.Handled = true;
                    if (SelectedWindow != null)
                    {
                        SelectedWindow.Close();
                    }
                };
            }
            SyncHost();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is TabItem && item is DockableWindow)
            {
                ((TabItem)element).SetBinding(HeaderedContentControl.HeaderProperty,
                    new Binding("TabText") { Source = item });
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            BindingOperations.ClearBinding(element, HeaderedContentControl.HeaderProperty);
            base.ClearContainerForItemOverride(element, item);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            SyncHost();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SyncHost();
            // A tab chosen by the user activates its window; changes made by the site itself do not.
            DockSite site = Site;
            if (!suppressActivation && IsLoaded && site != null && !site.IsBuilding && SelectedWindow != null)
            {
                site.SetLastActive(SelectedWindow);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // A click on the tab that is already selected activates its window too.
            TabItem tab = (e.OriginalSource is Visual) ? ContainerFromElement(this, (Visual)e.OriginalSource) as TabItem : null;
            DockableWindow window = tab != null ? ItemContainerGenerator.ItemFromContainer(tab) as DockableWindow : null;
            DockSite site = Site;
            if (window != null && window == SelectedWindow && site != null)
            {
                site.SetLastActive(window);
            }
        }

        /// <summary>Keeps the host's children equal to the windows, showing the selected one only.</summary>
        private void SyncHost()
        {
            if (host == null)
            {
                return;
            }
            List<DockableWindow> windows = Windows.ToList();
            foreach (UIElement child in host.Children.Cast<UIElement>().ToList())
            {
                if (!(child is DockableWindow) || !windows.Contains((DockableWindow)child))
                {
                    host.Children.Remove(child);
                }
            }
            foreach (DockableWindow window in windows)
            {
                if (!host.Children.Contains(window))
                {
                    host.Children.Add(window);
                }
                window.Visibility = (window == SelectedItem) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// The PART_WindowHost of a WindowGroup: shows the group's windows as visual children only, since each
    /// window already is a logical child (an item) of its group and WPF lets an element have one logical parent.
    /// </summary>
    public class WindowHost : Grid
    {
        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            return new UIElementCollection(this, null);
        }
    }

    /// <summary>Lays its Children (WindowGroups and SplitContainers) side by side in equal parts.</summary>
    public class SplitContainer : UniformGrid
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SplitContainer),
                new FrameworkPropertyMetadata(Orientation.Horizontal, (d, e) => ((SplitContainer)d).ApplyOrientation()));

        public SplitContainer()
        {
            ApplyOrientation();
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private void ApplyOrientation()
        {
            Rows = (Orientation == Orientation.Horizontal) ? 1 : 0;
            Columns = (Orientation == Orientation.Horizontal) ? 0 : 1;
        }
    }

    /// <summary>The document area of a DockSite; its Content is the SplitContainer that holds the document groups.</summary>
    public class DocumentContainer : ContentControl
    {
    }
}
