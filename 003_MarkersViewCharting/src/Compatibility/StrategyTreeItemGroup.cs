/*
 * Holds a named group of saved strategy adapters, raises change notification for its name, and
 * converts to and from a serializable adapter. UpdateAdapter copies Name and the current Children
 * into Adapter before saving, and RestoreFromAdapter reads them back after loading. Both methods
 * work on the Adapter instance created in the constructor or assigned later.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Markers.Persistency;

namespace Markers.View.Charting.Compatibility
{
    public class StrategyTreeItemGroup : INotifyPropertyChanged, IPersistencyAdapterProvider<StrategyTreeItemGroup.PersistencyAdapter>
    {
        private string name;
        public ObservableCollection<Core.Trading.Strategy.PersistencyAdapter> Children { get; set; }
        public string Name
        {
            get { return this.name; }
            set
            {
                // Notifies only when the value actually changes, so assigning the same name again
                // raises no event.
                if (this.name != value)
                {
                    this.name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        
        private PersistencyAdapter __adapter;
        [SerializationTarget]
        public PersistencyAdapter Adapter
        {
            get { return __adapter; }
            set { __adapter = value; }
        }
        


        public StrategyTreeItemGroup()
        {
            Adapter = new PersistencyAdapter();
            this.Children = new ObservableCollection<Core.Trading.Strategy.PersistencyAdapter>();
        }

        public void Add(Core.Trading.Strategy.PersistencyAdapter adapter)
        {
            this.Children.Add(adapter);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public void UpdateAdapter()
        {
            Adapter.Name = Name;
            // A fresh list on each call keeps children removed since an earlier save out of the
            // saved state; it holds the same adapter objects as Children.
            Adapter.SavedStrategyAdapters = new List<Core.Trading.Strategy.PersistencyAdapter>();
            foreach(Core.Trading.Strategy.PersistencyAdapter child in Children)
            {
                Adapter.SavedStrategyAdapters.Add(child);
            }
        }
        public void RestoreFromAdapter()
        {
            // Setting Name through the property raises PropertyChanged if the restored name
            // differs.
            this.Name = Adapter.Name;
            // Appends to Children instead of replacing it, so existing children stay beside the
            // restored ones; SavedStrategyAdapters must be non-null here.
            foreach (Core.Trading.Strategy.PersistencyAdapter sadapter in Adapter.SavedStrategyAdapters)
            {
                Children.Add(sadapter);
            }
        }

        /// <summary>
        /// Written to XML under the type name "Strategy".
        /// </summary>
        [XmlType(TypeName = "Strategy")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public string Name { get; set; }
            [SerializationTarget]
            public List<Core.Trading.Strategy.PersistencyAdapter> SavedStrategyAdapters { get; set; }
        }
    }
}
