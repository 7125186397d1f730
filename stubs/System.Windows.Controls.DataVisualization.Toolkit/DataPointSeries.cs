// Stands in for DataPointSeries of the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// A series of a <see cref="Chart"/> that takes one point from each item of ItemsSource: X from
    /// the property named by IndependentValuePath, Y from DependentValuePath. Items whose values
    /// are missing or not numbers are left out. The owning chart redraws when the items, the
    /// collection or a property of an item change.
    /// </summary>
    public abstract class DataPointSeries : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(DataPointSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }

        internal Chart Owner { get; set; }

        private readonly List<INotifyPropertyChanged> observedItems = new List<INotifyPropertyChanged>();

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (DataPointSeries)d;
            var oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= series.ItemsSource_CollectionChanged;
            }
            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += series.ItemsSource_CollectionChanged;
            }
            series.ObserveItems();
            series.Redraw();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ObserveItems();
            Redraw();
        }

        private void ObserveItems()
        {
            foreach (var item in observedItems)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            observedItems.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var observable = item as INotifyPropertyChanged;
                if (observable != null)
                {
                    observable.PropertyChanged += Item_PropertyChanged;
                    observedItems.Add(observable);
                }
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IndependentValuePath || e.PropertyName == DependentValuePath || string.IsNullOrEmpty(e.PropertyName))
            {
                Redraw();
            }
        }

        private void Redraw()
        {
            if (Owner != null)
            {
                Owner.InvalidateVisual();
            }
        }

        /// <summary>
        /// The points in the order of the items.
        /// </summary>
        internal List<Point> GetPoints()
        {
            var points = new List<Point>();
            if (ItemsSource == null)
            {
                return points;
            }
            foreach (var item in ItemsSource)
            {
                double? x = GetValue(item, IndependentValuePath);
                double? y = GetValue(item, DependentValuePath);
                if (x.HasValue && y.HasValue)
                {
                    points.Add(new Point(x.Value, y.Value));
                }
            }
            return points;
        }

        private static double? GetValue(object item, string path)
        {
            object value = item;
            if (!string.IsNullOrEmpty(path))
            {
                // Only one property name is looked up, so a dotted path gives no value and the
                // item is dropped, whereas the toolkit's series turns the path into a Binding that
                // follows each step of it.
                PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(path, false);
                value = property == null ? null : property.GetValue(item);
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToOADate();
            }
            if (value is IConvertible && !(value is string))
            {
                double result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return double.IsNaN(result) || double.IsInfinity(result) ? (double?)null : result;
            }
            return null;
        }

        /// <summary>
        /// Draws the points, already turned into screen points, inside the plot area.
        /// </summary>
        internal abstract void Render(System.Windows.Media.DrawingContext dc, IList<Point> screenPoints, Rect plotArea, double baseLine);
    }
}
