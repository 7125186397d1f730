/*
 * Base type for strategy conditions over a shared OrderedStockDataCollection. It holds a group
 * number and a relation type stored as an int. Its comparison, update and persistence methods are
 * virtual and do nothing here; derived items override them. Removal is signalled through the
 * Deleted event, which only code in the same assembly can trigger through OnDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Markers.Persistency;
using Markers.Base.Enums;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting.Core.Trading
{
    public class StrategyItem : INotifyPropertyChanged
    {
        public List<RelationType> RelationTypes { get; set; }

        private int groupNumber;
        public int GroupNumber
        {
            get { return groupNumber; }
            set
            {
                if (groupNumber != value)
                {
                    groupNumber = value;
                    OnPropertyChanged("GroupNumber");
                }
            }
        }

        private int relationTypeID;
        /// <summary>
        /// Stored as an int and exposed as an enum through RelationType; the cast accepts any int,
        /// even one outside the enum's defined values.
        /// </summary>
        public int RelationTypeID
        {
            get { return relationTypeID; }
            set
            {
                if (relationTypeID != value)
                {
                    relationTypeID = value;
                    OnPropertyChanged("RelationTypeID");
                }
            }
        }

        public RelationType RelationType
        {
            get { return (RelationType)RelationTypeID; }
        }

        public OrderedStockDataCollection ItemSource { get; set; }

        public StrategyItem(OrderedStockDataCollection itemSource)
        {
            ItemSource = itemSource;
            // Lists every RelationType value in declaration order, including None.
            RelationTypes = Enum.GetValues(typeof(RelationType)).Cast<RelationType>().ToList();
            RelationTypeID = (int)RelationType.None;
        }

        /// <summary>
        /// The base version always returns false, so an item that does not override it never
        /// passes.
        /// </summary>
        public virtual bool GetComparativeStatus(int id)
        {
            return false;
        }

        public virtual void Update(bool isHistoricalUpdate)
        {
        }

        /// <summary>
        /// Re-raises another object's event args with this item as sender; the parameter types keep
        /// it apart from the string overload below.
        /// </summary>
        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public event EventHandler<EventArgs> Deleted;
        /// <summary>
        /// Internal, so only code in the same assembly can announce a deletion.
        /// </summary>
        internal void OnDelete()
        {
            if (this.Deleted != null)
            {
                this.Deleted(this, new EventArgs());
            }
        }

        public virtual void UpdateAdapter()
        {
        }

        public virtual void RestoreFromAdapter()
        {
        }

        #region INotifyProperty

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
