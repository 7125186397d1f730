using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MarkersMenu;

namespace Markers.View.Charting
{
    /// <summary>
    /// A toolbar menu with one root item whose submenu is built from ItemsSource. Clicking an entry
    /// without children raises MenuItemClick with the entry's Tag. The chosen entry (SetChoice) is
    /// checked and its icon, or its name when it has none, is shown on the root item.
    /// </summary>
    public partial class MarkersMenu : UserControl
    {
        public delegate void MenuItemClickEventHandler(object sender, object tag);

        public event MenuItemClickEventHandler MenuItemClick;

        private IEnumerable<MenuItemSource> itemsSource;

        /// <summary>
        /// What the root item shows while nothing is chosen: the first entry's icon, or an arrow
        /// when the entries have no icon.
        /// </summary>
        private object defaultHeader;

        public MarkersMenu()
        {
            InitializeComponent();
            ResetChoice();
        }

        /// <summary>
        /// The entries of the root item; setting it rebuilds the menu and clears the choice.
        /// </summary>
        public IEnumerable<MenuItemSource> ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                rootItem.Items.Clear();
                defaultHeader = null;
                if (itemsSource != null)
                {
                    foreach (MenuItemSource source in itemsSource)
                    {
                        if (defaultHeader == null && source.Image != null)
                        {
                            defaultHeader = CopyImage(source.Image);
                        }
                        rootItem.Items.Add(CreateItem(source));
                    }
                }
                ResetChoice();
            }
        }

        /// <summary>
        /// The root item; its Items are the MenuItems built from ItemsSource, each with the entry's Tag.
        /// </summary>
        public MenuItem RootItem
        {
            get { return rootItem; }
        }

        /// <summary>
        /// Marks the entry whose Tag equals the given value as chosen; other entries are unchecked.
        /// A value that no entry carries only clears the choice.
        /// </summary>
        public void SetChoice(object tag)
        {
            ResetChoice();
            MenuItem item = FindItem(rootItem, tag);
            if (item == null)
            {
                return;
            }
            item.IsChecked = true;
            Image image = item.Icon as Image;
            rootItem.Header = image != null ? (object)CopyImage(image) : item.Header;
        }

        /// <summary>
        /// Unchecks every entry and shows the default header on the root item.
        /// </summary>
        public void ResetChoice()
        {
            Uncheck(rootItem);
            rootItem.Header = defaultHeader ?? "\u25BC";
        }

        private MenuItem CreateItem(MenuItemSource source)
        {
            var item = new MenuItem { Header = source.Name, Icon = source.Image, Tag = source.Tag };
            if (source.Children != null && source.Children.Count > 0)
            {
                foreach (MenuItemSource child in source.Children)
                {
                    item.Items.Add(CreateItem(child));
                }
            }
            else
            {
                item.Click += Item_Click;
            }
            return item;
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            var handler = MenuItemClick;
            if (handler != null)
            {
                handler(this, ((MenuItem)sender).Tag);
            }
        }

        private static MenuItem FindItem(MenuItem parent, object tag)
        {
            foreach (object child in parent.Items)
            {
                var item = child as MenuItem;
                if (item == null)
                {
                    continue;
                }
                if (item.Items.Count == 0 && Equals(item.Tag, tag))
                {
                    return item;
                }
                MenuItem found = FindItem(item, tag);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void Uncheck(MenuItem parent)
        {
            foreach (object child in parent.Items)
            {
                var item = child as MenuItem;
                if (item != null)
                {
                    item.IsChecked = false;
                    Uncheck(item);
                }
            }
        }

        /// <summary>
        /// An Image can have one parent only, so the root item gets its own Image of the same picture.
        /// </summary>
        private static Image CopyImage(Image image)
        {
            return new Image { Source = image.Source, Width = 16, Height = 16 };
        }
    }
}
