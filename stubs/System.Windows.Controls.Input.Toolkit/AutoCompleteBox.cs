// Stands in for AutoCompleteBox of the WPF Toolkit's System.Windows.Controls.Input.Toolkit: a text box
// whose drop-down lists the items of ItemsSource that the filter accepts for the typed text.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// A UserControl with a fixed text box, list box and popup, unlike the toolkit's
    /// AutoCompleteBox, which is a templated control that takes these parts from its control
    /// template.
    /// </summary>
    public class AutoCompleteBox : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        private static readonly DependencyPropertyKey SearchTextPropertyKey =
            DependencyProperty.RegisterReadOnly("SearchText", typeof(string), typeof(AutoCompleteBox),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SearchTextProperty = SearchTextPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox),
                new PropertyMetadata(null, OnFilterPropertyChanged));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenPropertyChanged));

        public static readonly DependencyProperty FilterModeProperty =
            DependencyProperty.Register("FilterMode", typeof(AutoCompleteFilterMode), typeof(AutoCompleteBox),
                new PropertyMetadata(AutoCompleteFilterMode.StartsWith, OnFilterPropertyChanged));

        public static readonly DependencyProperty ItemFilterProperty =
            DependencyProperty.Register("ItemFilter", typeof(AutoCompleteFilterPredicate<object>), typeof(AutoCompleteBox),
                new PropertyMetadata(null, OnItemFilterPropertyChanged));

        public static readonly DependencyProperty ValueMemberPathProperty =
            DependencyProperty.Register("ValueMemberPath", typeof(string), typeof(AutoCompleteBox),
                new PropertyMetadata(null, OnValueMemberPathPropertyChanged));

        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        private readonly TextBox textBox = new TextBox();
        private readonly ListBox listBox = new ListBox();
        private readonly Popup popup = new Popup();

        /// <summary>
        /// Set while the text is changed by the user in the text box, so the drop-down follows it.
        /// </summary>
        private bool userTyping;

        /// <summary>
        /// Set while the text is taken from a chosen item; the search text then stays what was typed.
        /// </summary>
        private bool textFromSelection;

        public AutoCompleteBox()
        {
            textBox.TextChanged += TextBox_TextChanged;
            textBox.PreviewKeyDown += TextBox_PreviewKeyDown;

            listBox.MinWidth = 120;
            listBox.MaxHeight = 300;
            listBox.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ListBox_MouseLeftButtonUp), true);

            popup.Child = listBox;
            popup.PlacementTarget = textBox;
            popup.Placement = PlacementMode.Bottom;
            popup.StaysOpen = false;
            popup.Closed += Popup_Closed;

            var grid = new Grid();
            grid.Children.Add(textBox);
            grid.Children.Add(popup);
            Content = grid;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The text the items are filtered by: what was last typed or set, not the text of a chosen item.
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            private set { SetValue(SearchTextPropertyKey, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public AutoCompleteFilterMode FilterMode
        {
            get { return (AutoCompleteFilterMode)GetValue(FilterModeProperty); }
            set { SetValue(FilterModeProperty, value); }
        }

        /// <summary>
        /// Used when FilterMode is Custom; setting it switches FilterMode to Custom.
        /// </summary>
        public AutoCompleteFilterPredicate<object> ItemFilter
        {
            get { return (AutoCompleteFilterPredicate<object>)GetValue(ItemFilterProperty); }
            set { SetValue(ItemFilterProperty, value); }
        }

        /// <summary>
        /// Property of the items whose value is listed and becomes the text when an item is chosen;
        /// without it the item's ToString is used.
        /// </summary>
        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> DropDownClosed;

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AutoCompleteBox)d).OnTextChanged((string)e.NewValue ?? string.Empty);
        }

        private static void OnFilterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AutoCompleteBox)d).RefreshView();
        }

        private static void OnItemFilterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            if (e.NewValue != null)
            {
                box.FilterMode = AutoCompleteFilterMode.Custom;
            }
            box.RefreshView();
        }

        private static void OnValueMemberPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AutoCompleteBox)d).listBox.DisplayMemberPath = (string)e.NewValue;
        }

        private static void OnIsDropDownOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            bool open = (bool)e.NewValue;
            if (open)
            {
                box.RefreshView();
            }
            box.popup.IsOpen = open;
            if (!open)
            {
                // Only DropDownClosed is raised in this stub, while the toolkit's box also raises
                // DropDownOpening, DropDownOpened and DropDownClosing, and a handler of
                // DropDownOpening or DropDownClosing can cancel the change.
                var handler = box.DropDownClosed;
                if (handler != null)
                {
                    handler(box, new RoutedPropertyChangedEventArgs<bool>(true, false));
                }
            }
        }

        private void OnTextChanged(string text)
        {
            if (textBox.Text != text)
            {
                textBox.Text = text;
            }
            if (!textFromSelection)
            {
                SearchText = text;
                // Text that no longer names the chosen item drops the choice.
                if (SelectedItem != null && GetItemText(SelectedItem) != text)
                {
                    SelectedItem = null;
                }
            }

            RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));

            if (userTyping)
            {
                // The list is filtered at once on every keystroke, with no MinimumPopulateDelay
                // and no Populating or Populated events, which the toolkit's box has.
                RefreshView();
                // One typed character is enough to open the drop-down here, while the toolkit's
                // box waits for MinimumPrefixLength characters, one by default.
                IsDropDownOpen = text.Length > 0 && listBox.Items.Count > 0;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            userTyping = true;
            try
            {
                Text = textBox.Text;
            }
            finally
            {
                userTyping = false;
            }
        }

        /// <summary>
        /// Up and Down move through the open list, Return takes the highlighted item, Escape closes.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsDropDownOpen)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Down:
                    if (listBox.SelectedIndex < listBox.Items.Count - 1)
                    {
                        listBox.SelectedIndex++;
                    }
                    Highlight();
                    e.Handled = true;
                    break;
                case Key.Up:
                    if (listBox.SelectedIndex > 0)
                    {
                        listBox.SelectedIndex--;
                    }
                    Highlight();
                    e.Handled = true;
                    break;
                case Key.Return:
                    if (listBox.SelectedItem != null)
                    {
                        Choose(listBox.SelectedItem);
                    }
                    else
                    {
                        IsDropDownOpen = false;
                    }
                    break;
                case Key.Escape:
                    IsDropDownOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        private void Highlight()
        {
            if (listBox.SelectedItem != null)
            {
                // A change of SelectedItem raises no SelectionChanged event in this stub, unlike
                // the toolkit's AutoCompleteBox.
                SelectedItem = listBox.SelectedItem;
                listBox.ScrollIntoView(listBox.SelectedItem);
            }
        }

        private void ListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                Choose(listBox.SelectedItem);
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            IsDropDownOpen = false;
        }

        /// <summary>
        /// The chosen item becomes SelectedItem and its text the Text; the drop-down closes.
        /// </summary>
        private void Choose(object item)
        {
            SelectedItem = item;
            textFromSelection = true;
            try
            {
                Text = GetItemText(item);
            }
            finally
            {
                textFromSelection = false;
            }
            textBox.CaretIndex = textBox.Text.Length;
            IsDropDownOpen = false;
        }

        /// <summary>
        /// Lists the items of ItemsSource that the filter mode accepts for SearchText, in source order.
        /// </summary>
        private void RefreshView()
        {
            IEnumerable source = ItemsSource;
            List<object> items = source == null
                ? new List<object>()
                : source.Cast<object>().Where(Accepts).ToList();
            listBox.ItemsSource = items;
        }

        private bool Accepts(object item)
        {
            string search = SearchText ?? string.Empty;
            switch (FilterMode)
            {
                case AutoCompleteFilterMode.Custom:
                    return ItemFilter == null || ItemFilter(search, item);
                case AutoCompleteFilterMode.StartsWith:
                    return GetItemText(item).StartsWith(search, StringComparison.CurrentCultureIgnoreCase);
                // Every mode other than Custom and StartsWith accepts all items in this stub,
                // while in the toolkit only None does and the other modes match by containment or
                // equality, case-sensitive or not.
                default:
                    return true;
            }
        }

        private string GetItemText(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }
            string path = ValueMemberPath;
            if (!string.IsNullOrEmpty(path))
            {
                // Only one property of the item's own type is read, so a dotted path falls back to
                // ToString, whereas the toolkit's box turns ValueMemberPath into a Binding that
                // follows the full path.
                var property = item.GetType().GetProperty(path);
                if (property != null)
                {
                    object value = property.GetValue(item, null);
                    return value == null ? string.Empty : value.ToString();
                }
            }
            return item.ToString();
        }
    }
}
