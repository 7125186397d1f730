/*
 * Base class for view models that share change notification, a busy state for the UI and a
 * persistency adapter. Each instance is created with an empty PersistencyAdapter. UpdateAdapter
 * copies the instance's Guid into the adapter as text. RestoreFromAdapter parses that text back
 * into PersistencyId and then swaps in a fresh adapter, so the adapter must be filled before it is
 * restored. GetLoginMarkets turns the communication configuration into a list of market names and
 * prefixes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Markers.Persistency;

namespace Markers.ViewModel
{
    /// <summary>
    /// Abstract: concrete view models derive from this class and may override UpdateAdapter and
    /// RestoreFromAdapter to save and restore more state.
    /// </summary>
    public abstract class MarkersViewModel : System.ComponentModel.INotifyPropertyChanged, IPersistencyAdapterProvider<MarkersViewModel.PersistencyAdapter>
    {
        #region Properties

        /// <summary>
        /// Never null after construction, because the constructor assigns a new adapter.
        /// </summary>
        public PersistencyAdapter Adapter { get; set; }

        /// <summary>
        /// Only code in the same assembly can set it; RestoreFromAdapter sets it from the stored
        /// text.
        /// </summary>
        public Guid PersistencyId { get; internal set; }

        /// <summary>
        /// The flag and the busy text below have protected fields, so subclasses can change them
        /// directly without raising PropertyChanged.
        /// </summary>
        protected bool disableUI = false;
        public bool DisableUI
        {
            get { return this.disableUI; }
            set
            {
                if (this.disableUI != value)
                {
                    this.disableUI = value;
                    this.OnPropertyChanged("DisableUI");
                }
            }
        }

        protected string busyIndicatorContent = string.Empty;
        public string BusyIndicatorContent
        {
            get { return this.busyIndicatorContent; }
            set
            {
                if (this.busyIndicatorContent != value)
                {
                    this.busyIndicatorContent = value;
                    this.OnPropertyChanged("BusyIndicatorContent");
                }
            }
        }

        #endregion // Properties

        /// <summary>
        /// Returns one LoginMarket per configuration row, copying each row's Name and Prefix. If
        /// CommunicationManager has no configuration, the result is an empty list, never null.
        /// </summary>
        internal List<LoginMarket> GetLoginMarkets()
        {
            List<LoginMarket> loginMarkets = new List<LoginMarket>();
            Markers.Communication.MarketConfiguration markets = Markers.Communication.CommunicationManager.Instance.Configuration;
            if (markets != null)
            {
                foreach (var markerts in markets.Rows)
                {
                    loginMarkets.Add(new LoginMarket() { Name = markerts.Name, Prefix = markerts.Prefix });
                }
            }
            return loginMarkets;
        }

        /// <summary>
        /// Cached across all instances: the first access to IsInDesignModeHelper works out the
        /// value, and later accesses reuse it.
        /// </summary>
        private static Boolean? isInDesignMode;
        protected static Boolean IsInDesignModeHelper
        {
            get
            {
                if (!isInDesignMode.HasValue)
                {
                    // Creates a throwaway DependencyObject only to query the WPF designer flag for
                    // it.
                    isInDesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());
                }

                return (Boolean)isInDesignMode;
            }
        }

        public Boolean IsInDesignMode { get { return MarkersViewModel.IsInDesignModeHelper; } }

        public MarkersViewModel()
        {
            this.Adapter = new PersistencyAdapter();
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public virtual void UpdateAdapter()
        {
            // Stores the Guid in its default "D" text form, for example
            // "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
            this.Adapter.PersistencyId = PersistencyId.ToString();
        }
        public virtual void RestoreFromAdapter()
        {
            // new Guid(string) throws if the stored text is null or not a valid Guid. A second
            // call straight after this one would therefore fail, because the replacement adapter
            // has no PersistencyId.
            this.PersistencyId = new Guid(this.Adapter.PersistencyId);
            this.Adapter = new PersistencyAdapter();
        }

        /// <summary>
        /// XmlType gives the nested adapter its own XML type name, so serialized data does not use
        /// the same name as the base Markers.Persistency.PersistencyAdapter.
        /// </summary>
        [XmlType(TypeName = "MarkersAdapter")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget()]
            public string PersistencyId { get; set; }

            [SerializationTarget()]
            public Boolean DisableUI { get; set; }

        }

    }
}
