using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Markers.View.Charting
{
    /// <summary>
    /// Finds named parts of generated elements (e.g. the parts of a document tab) in the visual tree.
    /// </summary>
    public static class DependencyObjectExtension
    {
        /// <summary>
        /// Returns the first element below parent, depth first, that is a T named childName and
        /// belongs to the tab showing tabText: the element its template belongs to (or, without a
        /// template, its visual parent) shows that text. Returns null when there is none.
        /// </summary>
        public static T TryFindChild<T>(this DependencyObject parent, string childName, string tabText) where T : FrameworkElement
        {
            if (!(parent is Visual))
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T element = child as T;
                if (element != null && element.Name == childName && IsOnTab(element, tabText))
                {
                    return element;
                }
                T found = child.TryFindChild<T>(childName, tabText);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static bool IsOnTab(FrameworkElement element, string tabText)
        {
            DependencyObject tab = element.TemplatedParent ?? VisualTreeHelper.GetParent(element);
            return tab != null && ShowsText(tab, tabText);
        }

        /// <summary>
        /// Whether the element, or an element below it, is a header, content or text equal to text.
        /// </summary>
        private static bool ShowsText(DependencyObject element, string text)
        {
            var headered = element as HeaderedContentControl;
            if (headered != null && Equals(headered.Header, text))
            {
                return true;
            }
            var content = element as ContentControl;
            if (content != null && Equals(content.Content, text))
            {
                return true;
            }
            var textBlock = element as TextBlock;
            if (textBlock != null && textBlock.Text == text)
            {
                return true;
            }
            var textBox = element as TextBox;
            if (textBox != null && textBox.Text == text)
            {
                return true;
            }
            if (!(element is Visual))
            {
                return false;
            }
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                if (ShowsText(VisualTreeHelper.GetChild(element, i), text))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
