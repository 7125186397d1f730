/*
 * Turns enum values into display text and builds the lists behind the drawing, symbol and
 * indicator menus. Each FriendlyName overload builds a resource key from its own format mask and
 * looks it up in the running WPF application's resources, falling back to the enum's own name.
 * Menu items pair an enum value with that text and an image made from an icon or bitmap resource.
 * The drawings menu nests Gann and Fibonacci submenus under group items. Every lookup goes through
 * Application.Current, so these methods need a running WPF Application object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using MarkersMenu;
using Markers.Base;

namespace Markers.View.Charting.Extensions
{
    public static class FriendlyNameExtension
    {
        /// <summary>
        /// All FriendlyName overloads differ only in the mask they pass, so each enum's labels live
        /// under their own key pattern.
        /// </summary>
        public static string FriendlyName(this DrawingType type)
        {
            return GetFriendlyName(type.ToString(), Resources.UILabelFormats.DrawingsFriendlyNameMask);
        }

        public static string FriendlyName(this IndicatorType type)
        {
            return GetFriendlyName(type.ToString(), Resources.UILabelFormats.IndicatorsFriendlyNameMask);
        }

        public static string FriendlyName(this Interval type)
        {
            return GetFriendlyName(type.ToString(), Resources.UILabelFormats.IntervalsFriendlyNameMask);
        }

        /// <summary>
        /// Uses a separate mask for the same Interval values, so short and long labels are distinct
        /// resource entries; both fall back to the same enum name.
        /// </summary>
        public static string FriendlyNameShort(this Interval type)
        {
            return GetFriendlyName(type.ToString(), Resources.UILabelFormats.IntervalsShortFriendlyNameMask);
        }

        public static string FriendlyName(this SeriesType type)
        {
            return GetFriendlyName(type.ToString(), Resources.UILabelFormats.SeriesTypesFriendlyNameMask);
        }

        public static string FriendlyName(this DrawElementTextHorizontalAlignment type)
        {
            return GetFriendlyName(type.ToString(), Resources.UILabelFormats.DrawElementTextHorizontalAlignmentFriendlyNameMask);
        }

        /// <summary>
        /// string.Format substitutes the enum name into the mask's {0} placeholder; for example a
        /// mask shaped like "Prefix_{0}" with Line would yield the key "Prefix_Line".
        /// </summary>
        private static string GetFriendlyName(string type, string mask)
        {

            // TryFindResource returns null instead of throwing when the key is absent, which is
            // what lets the fallback below work.
            object value = Application.Current.TryFindResource(string.Format(mask, type));
            if (value != null)
            {
                // An explicit cast, so a resource that exists under the key but is not a string
                // throws InvalidCastException rather than falling back.
                return (String) value;
            }
            // A missing translation still shows something readable, the raw enum name such as
            // "GannFan".
            return type;
        }

        /// <summary>
        /// The Icon and Bitmap overloads both funnel into the Image overload; namedItem defaults to
        /// true, so drawing items get a label unless told otherwise.
        /// </summary>
        private static MenuItemSource GetMenuItemSource(DrawingType type, Icon icon, bool namedItem = true)
        {
            return GetMenuItemSource(type, icon.ToImage(), namedItem);
        }
        private static MenuItemSource GetMenuItemSource(DrawingType type, Bitmap bmp,bool namedItem = true)
        {
            return GetMenuItemSource(type, bmp.ToImage(), namedItem);
        }
        /// <summary>
        /// With namedItem false the label is an empty string and the image alone identifies the
        /// item, as the symbols menu needs.
        /// </summary>
        private static MenuItemSource GetMenuItemSource(DrawingType type, System.Windows.Controls.Image image, bool namedItem)
        {
            return new MenuItemSource(type, namedItem ?type.FriendlyName() : string.Empty, image);
        }
        /// <summary>
        /// Indicator items carry no image, only the localized name.
        /// </summary>
        private static MenuItemSource GetMenuItemSource(IndicatorType type)
        {
            return new MenuItemSource(type, type.FriendlyName(), null);
        }

        /// <summary>
        /// Builds fresh lists on every call, so callers may change them freely and the names
        /// reflect the language current at call time. The order of the Add calls is the menu order.
        /// The submenus are filled first and attached at the point where their group item is added:
        /// Fibonacci after SemiEllipse, Gann just before Text.
        /// </summary>
        public static List<MenuItemSource> GetDrawingsMarkersMenu()
        {
            var source = new List<MenuItemSource>();
            var gannSubmenu = new List<MenuItemSource>();
            var fiboSubmenu = new List<MenuItemSource>();
            gannSubmenu.Add(GetMenuItemSource(DrawingType.GannSquare, Resources.GraphicsResourcesHelper.GannSquare));
            gannSubmenu.Add(GetMenuItemSource(DrawingType.GannFan, Resources.GraphicsResourcesHelper.GannFan));
            gannSubmenu.Add(GetMenuItemSource(DrawingType.GannCenter, Resources.GraphicsResourcesHelper.GannCenter));
            gannSubmenu.Add(GetMenuItemSource(DrawingType.FastTrendlines, Resources.GraphicsResourcesHelper.FastTrendLines));
            gannSubmenu.Add(GetMenuItemSource(DrawingType.TrueTrendline, Resources.GraphicsResourcesHelper.TrueTrendLine));
            gannSubmenu.Add(GetMenuItemSource(DrawingType.GannForecaster, Resources.GraphicsResourcesHelper.GannForecaster));
            gannSubmenu.Add(GetMenuItemSource(DrawingType.GannTimer, Resources.GraphicsResourcesHelper.GannTimer));
            fiboSubmenu.Add(GetMenuItemSource(DrawingType.Fibonacci, Resources.GraphicsResourcesHelper.Fibo));
            fiboSubmenu.Add(GetMenuItemSource(DrawingType.FibonacciVertical, Resources.GraphicsResourcesHelper.VertFibo));
            fiboSubmenu.Add(GetMenuItemSource(DrawingType.FibonacciFan, Resources.GraphicsResourcesHelper.FiboFan));
            fiboSubmenu.Add(GetMenuItemSource(DrawingType.FibonacciArcs, Resources.GraphicsResourcesHelper.FiboArcs));
            fiboSubmenu.Add(GetMenuItemSource(DrawingType.FibonacciExtension, Resources.GraphicsResourcesHelper.FiboExt));
            fiboSubmenu.Add(GetMenuItemSource(DrawingType.FibonacciTimes, Resources.GraphicsResourcesHelper.FiboTime));
            source.Add(GetMenuItemSource(DrawingType.BaseLine, Resources.GraphicsResourcesHelper.BaseLine));
            source.Add(GetMenuItemSource(DrawingType.Line, Resources.GraphicsResourcesHelper.Line));
            source.Add(GetMenuItemSource(DrawingType.Channel, Resources.GraphicsResourcesHelper.Channel));
            source.Add(GetMenuItemSource(DrawingType.HorizontalLine, Resources.GraphicsResourcesHelper.HorizLine));
            source.Add(GetMenuItemSource(DrawingType.VerticalLine, Resources.GraphicsResourcesHelper.VertLine));
            source.Add(GetMenuItemSource(DrawingType.HorizontalParallel, Resources.GraphicsResourcesHelper.HorizPar));
            source.Add(GetMenuItemSource(DrawingType.VerticalParallel, Resources.GraphicsResourcesHelper.VertPar));
            source.Add(GetMenuItemSource(DrawingType.RectangleM, Resources.GraphicsResourcesHelper.Rect));
            source.Add(GetMenuItemSource(DrawingType.Triangle, Resources.GraphicsResourcesHelper.Triangle));
            source.Add(GetMenuItemSource(DrawingType.Ellipse, Resources.GraphicsResourcesHelper.Ellipsis));
            source.Add(GetMenuItemSource(DrawingType.SemiEllipse, Resources.GraphicsResourcesHelper.SemiEllipsis));
            // A group item takes no image and gets the submenu list as its children; its label
            // comes through the same friendly-name lookup as leaf items.
            source.Add(new MenuItemSource(DrawingType.FibonacciGroup, DrawingType.FibonacciGroup.FriendlyName(), null, fiboSubmenu));
            source.Add(GetMenuItemSource(DrawingType.APitchfork, Resources.GraphicsResourcesHelper.APitchfork));
            source.Add(GetMenuItemSource(DrawingType.Cycles, Resources.GraphicsResourcesHelper.Cycles));
            source.Add(GetMenuItemSource(DrawingType.TargetPrice, Resources.GraphicsResourcesHelper.TargetPrice));
            source.Add(GetMenuItemSource(DrawingType.HVEA, Resources.GraphicsResourcesHelper.Hvea));
            source.Add(GetMenuItemSource(DrawingType.HVTA, Resources.GraphicsResourcesHelper.Hvta));
            source.Add(GetMenuItemSource(DrawingType.HorizontalLines, Resources.GraphicsResourcesHelper.HorizontalLines));
            source.Add(new MenuItemSource(DrawingType.GannGroup, DrawingType.GannGroup.FriendlyName(), null,gannSubmenu));
            source.Add(GetMenuItemSource(DrawingType.Text, Resources.GraphicsResourcesHelper.Text));
            return source;
        }
        
        /// <summary>
        /// Digits 0 to 9, eight arrows, then Bull and Bear, all built with namedItem false, so
        /// every entry has an empty label.
        /// </summary>
        public static List<MenuItemSource> GetSymbolsMarkersMenu()
        {
            return new List<MenuItemSource>
            {
                GetMenuItemSource(DrawingType.Num0, Resources.GraphicsResourcesHelper.Num0,false),
                GetMenuItemSource(DrawingType.Num1, Resources.GraphicsResourcesHelper.Num1,false),
                GetMenuItemSource(DrawingType.Num2, Resources.GraphicsResourcesHelper.Num2,false),
                GetMenuItemSource(DrawingType.Num3, Resources.GraphicsResourcesHelper.Num3,false),
                GetMenuItemSource(DrawingType.Num4, Resources.GraphicsResourcesHelper.Num4,false),
                GetMenuItemSource(DrawingType.Num5, Resources.GraphicsResourcesHelper.Num5,false),
                GetMenuItemSource(DrawingType.Num6, Resources.GraphicsResourcesHelper.Num6,false),
                GetMenuItemSource(DrawingType.Num7, Resources.GraphicsResourcesHelper.Num7,false),
                GetMenuItemSource(DrawingType.Num8, Resources.GraphicsResourcesHelper.Num8,false),
                GetMenuItemSource(DrawingType.Num9, Resources.GraphicsResourcesHelper.Num9,false),
            
                GetMenuItemSource(DrawingType.ArrowLeft, Resources.GraphicsResourcesHelper.ArrowLeft,false),
                GetMenuItemSource(DrawingType.ArrowRight, Resources.GraphicsResourcesHelper.ArrowRight,false),
                GetMenuItemSource(DrawingType.ArrowUp, Resources.GraphicsResourcesHelper.ArrowUp,false),
                GetMenuItemSource(DrawingType.ArrowDown, Resources.GraphicsResourcesHelper.ArrowDown,false),
                GetMenuItemSource(DrawingType.ArrowLeftUp, Resources.GraphicsResourcesHelper.ArrowLeftUp,false),
                GetMenuItemSource(DrawingType.ArrowRightUp, Resources.GraphicsResourcesHelper.ArrowRightUp,false),
                GetMenuItemSource(DrawingType.ArrowRightDown, Resources.GraphicsResourcesHelper.ArrowRightDown,false),
                GetMenuItemSource(DrawingType.ArrowLeftDown, Resources.GraphicsResourcesHelper.ArrowLeftDown,false),
            
                GetMenuItemSource(DrawingType.Bull, Resources.GraphicsResourcesHelper.Bull,false),
                GetMenuItemSource(DrawingType.Bear, Resources.GraphicsResourcesHelper.Bear,false),
            };
        }
        /// <summary>
        /// Static, so a single value is shared by every caller in the process.
        /// </summary>
        public static MenuItemSource PivotMenuItem { get; set; }
        /// <summary>
        /// Lists every IndicatorType except Unknown, sorted by localized name, so the order follows
        /// the current language rather than the enum order.
        /// </summary>
        public static List<MenuItemSource> GetIndicatorsMarkersMenu()
        {
            var list = new List<MenuItemSource>();
            // GetEnumValues returns the declared values in ascending numeric order; the sort below
            // replaces that order.
            var filter = typeof (IndicatorType).GetEnumValues().Cast<IndicatorType>().ToList();
            foreach (var type in filter)
            {
                list.Add(GetMenuItemSource(type));
            }
            // The cast assumes each item's Tag holds the IndicatorType it was built from. Find
            // returns null when nothing matches, so the guard keeps removal optional.
            var item = list.Find(i => (IndicatorType) i.Tag == IndicatorType.Unknown);
            if (item != null)
                list.Remove(item);
            // OrderBy is a stable sort using the default culture-sensitive string comparison, so
            // entries with equal names keep their enum order.
            return list.OrderBy(i => i.Name).ToList();
        }

        /// <summary>
        /// Maps every Interval except Intraday to its localized name; Dictionary.Add would throw only on
        /// duplicate keys, and enum values are distinct.
        /// </summary>
        public static Dictionary<Interval, string> GetIntervalsFriendlyName()
        {
            var dic = new Dictionary<Interval, string>();
            var filter = typeof (Interval).GetEnumValues().Cast<Interval>().ToList();
            // List.Remove drops the first matching entry and simply returns false if none is
            // found.
            filter.Remove(Interval.Intraday);
            foreach (var type in filter)
            {
                dic.Add(type, type.FriendlyName());
            }
            return dic;
        }

    }
}
