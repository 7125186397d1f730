// Stands in for the windows of the docking library Divelements.SandDock: DockableWindow (a pane shown as
// a tab of a WindowGroup), DocumentWindow (the same, opened in the document area) and WindowCloseMethod.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Divelements.SandDock
{
    /// <summary>What Close does with the window's place: Hide keeps it for the next Open, CloseOnly forgets it.</summary>
    public enum WindowCloseMethod
    {
        CloseOnly,
        Hide
    }

    public class DockableWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DockableWindow),
                new FrameworkPropertyMetadata(null, (d, e) => d.CoerceValue(TabTextProperty)));

        /// <summary>Text of the window's tab; when not set it is the Title.</summary>
        public static readonly DependencyProperty TabTextProperty =
            DependencyProperty.Register("TabText", typeof(string), typeof(DockableWindow),
                new FrameworkPropertyMetadata(null, null,
                    (d, value) => string.IsNullOrEmpty((string)value) ? ((DockableWindow)d).Title : value));

        private DockSite dockSite;
        private WindowGroup closedGroup;

        public DockableWindow()
        {
            Guid = Guid.NewGuid();
            CloseMethod = WindowCloseMethod.Hide;
        }

        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        /// <summary>Identifies the window in the layout string of its DockSite.</summary>
        public Guid Guid { get; set; }

        public WindowCloseMethod CloseMethod { get; set; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string TabText
        {
            get { return (string)GetValue(TabTextProperty); }
            set { SetValue(TabTextProperty, value); }
        }

        /// <summary>The site the window opens in: the one it was given, else the one holding it.</summary>
        public DockSite DockSite
        {
            get { return dockSite ?? (Group != null ? Group.Site : null); }
            set { dockSite = value; }
        }

        /// <summary>True while the window is the shown tab of its group.</summary>
        public bool IsSelected
        {
            get { return Group != null && Group.SelectedItem == this; }
        }

        public bool IsLastActiveWindow
        {
            get { return DockSite != null && DockSite.LastActiveWindow == this; }
        }

        internal WindowGroup Group
        {
            get { return Parent as WindowGroup; }
        }

        /// <summary>
        /// Shows the window as the selected tab and makes it the last active window of its site. A closed
        /// window goes back to the group it was closed from (CloseMethod Hide), else a document goes to the
        /// group of the active document and any other window to the first docked group.
        /// </summary>
        public void Open()
        {
            DockSite site = DockSite;
            if (site == null)
            {
                throw new InvalidOperationException("The window has no DockSite to open in.");
            }

            WindowGroup group = Group;
            if (group == null)
            {
                group = (closedGroup != null && closedGroup.Site == site) ? closedGroup : site.GetTargetGroup(this);
            }
            closedGroup = null;
            site.Place(this, group);
            site.SetLastActive(this);
        }

        /// <summary>Raises Closing (cancellable), takes the window out of its group and raises Closed.</summary>
        public void Close()
        {
            if (Group == null)
            {
                return;
            }

            CancelEventArgs args = new CancelEventArgs();
            if (Closing != null)
            {
                Closing(this, args);
            }
            // A Closing handler may have closed or removed the window itself.
            if (args.Cancel || Group == null)
            {
                return;
            }

            WindowGroup group = Group;
            Detach();
            closedGroup = (CloseMethod == WindowCloseMethod.Hide) ? group : null;

            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>Takes the window out of its site without events; a later Open starts afresh.</summary>
        public void Remove()
        {
            Detach();
            closedGroup = null;
        }

        private void Detach()
        {
            WindowGroup group = Group;
            if (group == null)
            {
                return;
            }

            DockSite site = DockSite;
            group.RemoveWindow(this);
            if (site != null && site.LastActiveWindow == this)
            {
                site.SetLastActive(group.SelectedWindow);
                if (site.LastActiveWindow == null)
                {
                    site.ActivatePrimaryDocument();
                }
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (Group != null && DockSite != null)
            {
                DockSite.SetLastActive(this);
            }
        }
    }

    /// <summary>A window that opens in the document area of its DockSite.</summary>
    public class DocumentWindow : DockableWindow
    {
    }
}
