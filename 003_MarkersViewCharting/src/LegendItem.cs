using System.ComponentModel;
using System.Windows.Media;

namespace Markers.View.Charting
{
    /// <summary>
    /// One line of a legend: the series name, the price under the pointer and the colour it is
    /// shown in. Changes are notified, so the legend follows the pointer.
    /// </summary>
    public class LegendItem : INotifyPropertyChanged
    {
        private string name;
        private string price;
        private SolidColorBrush color;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Price
        {
            get { return price; }
            set
            {
                if (price != value)
                {
                    price = value;
                    OnPropertyChanged("Price");
                }
            }
        }

        public SolidColorBrush Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
