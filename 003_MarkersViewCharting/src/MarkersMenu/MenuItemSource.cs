using System.Collections.Generic;
using System.Windows.Controls;

namespace MarkersMenu
{
    /// <summary>
    /// One entry of a MarkersMenu: the value handed to MenuItemClick, the label, the icon and the
    /// entries of its submenu. An entry with children opens a submenu and is not clicked itself.
    /// </summary>
    public class MenuItemSource
    {
        public MenuItemSource(object tag, string name, Image image, List<MenuItemSource> children = null)
        {
            Tag = tag;
            Name = name;
            Image = image;
            Children = children;
        }

        public object Tag { get; private set; }

        public string Name { get; private set; }

        public Image Image { get; private set; }

        public List<MenuItemSource> Children { get; private set; }
    }
}
