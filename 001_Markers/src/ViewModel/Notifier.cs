using System.ComponentModel;

namespace Markers.ViewModel
{
    /// <summary>
    /// Plain change-notification base for view models that need no persistency adapter.
    /// </summary>
    public abstract class Notifier : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
