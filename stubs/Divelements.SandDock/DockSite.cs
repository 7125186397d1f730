// Stands in for DockSite of the docking library Divelements.SandDock: the root of a window tree (docked
// SplitContainers around a document area), its last active window, and its layout as an XML string.
//
// Layout string written by GetLayout and read by SetLayout:
//   <DockLayout>                                                         (not "Layout": the app wraps each layout in one)
//     <SplitContainer Orientation="Horizontal" Dock="Left" Size="250">     (one per docked container)
//       <WindowGroup SelectedWindow="{guid}"><Window Guid="{guid}" />...</WindowGroup>
//       <SplitContainer Orientation="Vertical">...</SplitContainer>        (nested, any depth)
//     </SplitContainer>
//     <DocumentContainer><SplitContainer Orientation="Horizontal">...</SplitContainer></DocumentContainer>
//   </DockLayout>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Divelements.SandDock
{
    public enum DockSituation
    {
        Docked,
        Document
    }

    /// <summary>Raised by SetLayout for each window Guid; Window is the window to place there, or null to leave it out.</summary>
    public class LoadWindowEventArgs : EventArgs
    {
        public LoadWindowEventArgs(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; private set; }

        public DockableWindow Window { get; set; }
    }

    /// <summary>
    /// Docks its SplitContainer children by the attached Dock property and fills the rest with the document
    /// area: the DocumentContainer child, or else the SplitContainer child that has no Dock set.
    /// </summary>
    public class DockSite : DockPanel
    {
        /// <summary>Width (Left, Right) or height (Top, Bottom) of a docked container that sets none.</summary>
        public const double DockedSize = 250;

        public static new readonly DependencyProperty DockProperty = DockPanel.DockProperty.AddOwner(typeof(DockSite));

        public static new Dock GetDock(UIElement element)
        {
            return DockPanel.GetDock(element);
        }

        public static new void SetDock(UIElement element, Dock dock)
        {
            DockPanel.SetDock(element, dock);
        }

        public event EventHandler LastActiveWindowChanged;
        public event EventHandler<LoadWindowEventArgs> LoadWindow;
        /// <summary>Raised after the user docks a window elsewhere; this stand-in has no dragging, so nothing raises it.</summary>
        public event EventHandler DockingStopped;

        public DockableWindow LastActiveWindow { get; private set; }

        public DocumentContainer DocumentContainer
        {
            get { return Children.OfType<DocumentContainer>().FirstOrDefault(); }
        }

        /// <summary>True while SetLayout rebuilds the tree; selection changes then activate nothing.</summary>
        internal bool IsBuilding { get; private set; }

        private IEnumerable<SplitContainer> DockedRoots
        {
            get { return Children.OfType<SplitContainer>().Where(IsDocked); }
        }

        private IEnumerable<WindowGroup> DockedGroups
        {
            get { return DockedRoots.SelectMany(GroupsIn); }
        }

        private IEnumerable<WindowGroup> DocumentGroups
        {
            get
            {
                SplitContainer root = GetDocumentRoot(false);
                return root != null ? GroupsIn(root) : Enumerable.Empty<WindowGroup>();
            }
        }

        public DockableWindow[] GetAllWindows()
        {
            return DockedGroups.Concat(DocumentGroups).SelectMany(g => g.Windows).ToArray();
        }

        public DockableWindow[] GetAllWindows(DockSituation situation)
        {
            IEnumerable<WindowGroup> groups = (situation == DockSituation.Document) ? DocumentGroups : DockedGroups;
            return groups.SelectMany(g => g.Windows).ToArray();
        }

        /// <summary>
        /// Makes the primary document the last active window: the selected window of the document group
        /// that holds the last active window, else of the first document group that shows one.
        /// </summary>
        public void ActivatePrimaryDocument()
        {
            List<WindowGroup> groups = DocumentGroups.ToList();
            DockableWindow primary = null;
            if (LastActiveWindow != null && groups.Contains(LastActiveWindow.Group))
            {
                primary = LastActiveWindow.Group.SelectedWindow;
            }
            if (primary == null)
            {
                primary = groups.Select(g => g.SelectedWindow).FirstOrDefault(w => w != null);
            }
            if (primary != null)
            {
                SetLastActive(primary);
            }
        }

        /// <summary>Lays the site out again at once.</summary>
        public void Refresh()
        {
            InvalidateMeasure();
            UpdateLayout();
        }

        public string GetLayout(bool includeDocuments)
        {
            XElement layout = new XElement("DockLayout");
            foreach (SplitContainer docked in DockedRoots)
            {
                Dock dock = GetDock(docked);
                double size = (dock == Dock.Left || dock == Dock.Right) ? docked.Width : docked.Height;
                XElement element = WriteSplit(docked);
                element.SetAttributeValue("Dock", dock);
                if (!double.IsNaN(size))
                {
                    element.SetAttributeValue("Size", size);
                }
                layout.Add(element);
            }
            if (includeDocuments)
            {
                SplitContainer root = GetDocumentRoot(false);
                layout.Add(new XElement("DocumentContainer", root != null ? WriteSplit(root) : null));
            }
            return layout.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Rebuilds each container named in the layout. For every Window element LoadWindow is raised with
        /// its Guid; the args come with the window of that Guid this site already shows, if any, and the
        /// window the handlers leave in Window is placed. Windows no one supplies are left out.
        /// </summary>
        public void SetLayout(string layout)
        {
            XElement root = XElement.Parse(layout);
            Dictionary<Guid, DockableWindow> known = new Dictionary<Guid, DockableWindow>();
            foreach (DockableWindow window in GetAllWindows())
            {
                if (!known.ContainsKey(window.Guid))
                {
                    known.Add(window.Guid, window);
                }
            }
            HashSet<DockableWindow> placed = new HashSet<DockableWindow>();
            List<SplitContainer> unusedDocked = DockedRoots.ToList();

            IsBuilding = true;
            try
            {
                foreach (XElement element in root.Elements())
                {
                    SplitContainer target;
                    XElement content = element;
                    if (element.Name == "DocumentContainer")
                    {
                        target = GetDocumentRoot(true);
                        content = element.Element("SplitContainer");
                    }
                    else if (element.Name == "SplitContainer")
                    {
                        Dock dock = Parse(element.Attribute("Dock"), Dock.Left);
                        target = unusedDocked.FirstOrDefault(s => GetDock(s) == dock);
                        if (target == null)
                        {
                            target = new SplitContainer();
                            SetDock(target, dock);
                            Children.Insert(0, target);
                        }
                        unusedDocked.Remove(target);
                        XAttribute size = element.Attribute("Size");
                        if (size != null)
                        {
                            target.SetValue((dock == Dock.Left || dock == Dock.Right) ? WidthProperty : HeightProperty, (double)size);
                        }
                    }
                    else
                    {
                        continue;
                    }

                    foreach (WindowGroup group in GroupsIn(target))
                    {
                        foreach (DockableWindow window in group.Windows.ToList())
                        {
                            group.RemoveWindow(window);
                        }
                    }
                    target.Children.Clear();
                    if (content != null)
                    {
                        Fill(target, content, known, placed);
                    }
                }
            }
            finally
            {
                IsBuilding = false;
            }

            if (LastActiveWindow != null && !GetAllWindows().Contains(LastActiveWindow))
            {
                SetLastActive(null);
            }
        }

        internal void SetLastActive(DockableWindow window)
        {
            if (LastActiveWindow == window)
            {
                return;
            }
            LastActiveWindow = window;
            if (LastActiveWindowChanged != null)
            {
                LastActiveWindowChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Where Open puts a window that has no group to go back to.</summary>
        internal WindowGroup GetTargetGroup(DockableWindow window)
        {
            List<WindowGroup> documentGroups = DocumentGroups.ToList();
            WindowGroup group = null;
            if (window is DocumentWindow)
            {
                if (LastActiveWindow != null && documentGroups.Contains(LastActiveWindow.Group))
                {
                    group = LastActiveWindow.Group;
                }
            }
            else
            {
                group = DockedGroups.FirstOrDefault();
            }
            group = group ?? documentGroups.FirstOrDefault();
            if (group == null)
            {
                group = new WindowGroup();
                GetDocumentRoot(true).Children.Add(group);
            }
            return group;
        }

        internal void Place(DockableWindow window, WindowGroup group)
        {
            if (window.Group != null && window.Group != group)
            {
                window.Group.RemoveWindow(window);
            }
            window.DockSite = this;
            group.AddWindow(window, true);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            foreach (SplitContainer docked in DockedRoots)
            {
                Dock dock = GetDock(docked);
                DependencyProperty size = (dock == Dock.Left || dock == Dock.Right) ? WidthProperty : HeightProperty;
                if (double.IsNaN((double)docked.GetValue(size)))
                {
                    docked.SetValue(size, DockedSize);
                }
            }
            return base.MeasureOverride(constraint);
        }

        private static bool IsDocked(UIElement element)
        {
            return element.ReadLocalValue(DockProperty) != DependencyProperty.UnsetValue;
        }

        private SplitContainer GetDocumentRoot(bool create)
        {
            DocumentContainer container = DocumentContainer;
            if (container != null)
            {
                if (create && !(container.Content is SplitContainer))
                {
                    container.Content = new SplitContainer();
                }
                return container.Content as SplitContainer;
            }
            SplitContainer root = Children.OfType<SplitContainer>().FirstOrDefault(s => !IsDocked(s));
            if (root == null && create)
            {
                root = new SplitContainer();
                Children.Add(root);
            }
            return root;
        }

        private static IEnumerable<WindowGroup> GroupsIn(UIElement element)
        {
            if (element is WindowGroup)
            {
                return new[] { (WindowGroup)element };
            }
            if (element is SplitContainer)
            {
                return ((SplitContainer)element).Children.OfType<UIElement>().SelectMany(GroupsIn);
            }
            return Enumerable.Empty<WindowGroup>();
        }

        private static XElement WriteSplit(SplitContainer split)
        {
            XElement element = new XElement("SplitContainer", new XAttribute("Orientation", split.Orientation));
            foreach (UIElement child in split.Children)
            {
                if (child is SplitContainer)
                {
                    element.Add(WriteSplit((SplitContainer)child));
                }
                else if (child is WindowGroup)
                {
                    WindowGroup group = (WindowGroup)child;
                    element.Add(new XElement("WindowGroup",
                        group.SelectedWindow != null ? new XAttribute("SelectedWindow", group.SelectedWindow.Guid) : null,
                        group.Windows.Select(w => new XElement("Window", new XAttribute("Guid", w.Guid)))));
                }
            }
            return element;
        }

        private void Fill(SplitContainer target, XElement element, Dictionary<Guid, DockableWindow> known, HashSet<DockableWindow> placed)
        {
            target.Orientation = Parse(element.Attribute("Orientation"), Orientation.Horizontal);
            foreach (XElement child in element.Elements())
            {
                if (child.Name == "SplitContainer")
                {
                    SplitContainer split = new SplitContainer();
                    Fill(split, child, known, placed);
                    if (split.Children.Count > 0)
                    {
                        target.Children.Add(split);
                    }
                }
                else if (child.Name == "WindowGroup")
                {
                    WindowGroup group = new WindowGroup();
                    foreach (XElement item in child.Elements("Window"))
                    {
                        Guid guid;
                        if (!Guid.TryParse((string)item.Attribute("Guid"), out guid))
                        {
                            continue;
                        }
                        DockableWindow existing;
                        known.TryGetValue(guid, out existing);
                        LoadWindowEventArgs args = new LoadWindowEventArgs(guid) { Window = existing };
                        if (LoadWindow != null)
                        {
                            LoadWindow(this, args);
                        }
                        if (args.Window != null && placed.Add(args.Window))
                        {
                            Place(args.Window, group);
                        }
                    }
                    if (group.Items.Count > 0)
                    {
                        string selected = (string)child.Attribute("SelectedWindow");
                        group.SelectedWindow = group.Windows.FirstOrDefault(w => w.Guid.ToString() == selected) ?? group.Windows.First();
                        target.Children.Add(group);
                    }
                }
            }
        }

        private static T Parse<T>(XAttribute attribute, T fallback) where T : struct
        {
            T value;
            return (attribute != null && Enum.TryParse(attribute.Value, out value)) ? value : fallback;
        }
    }
}
