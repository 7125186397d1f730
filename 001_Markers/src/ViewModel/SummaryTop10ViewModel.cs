using System.Collections.Generic;
using System.Linq;
using Markers.Compatibility.Charting;
using Markers.Extensions;
using Markers.Model;
using Markers.Persistency;
using Markers.View.Charting.UserControls;
using Markers.Base;

namespace Markers.ViewModel
{
    /// <summary>
    /// Shows at most ten filtered instruments with volume and a non-zero percent change, highest
    /// change first.
    /// </summary>
    public class SummaryTop10ViewModel : ListingsViewModel<Compatibility.Charting.SummaryItem>
    {
        public SummaryTop10ViewModel()
            : base(null)
        {
        }

        internal override void ResetCollection()
        {
            // Clearing first means every filtered item is re-added as new rather than updated in
            // place.
            IEnumerable<Model.SummaryItem> temp = DataStore.Instance.SummaryItems;
            Values.Clear();
            UpdateCollection(temp.ToViewModelEnum());
        }

        protected override void ResetAffectedElements()
        {
            ResetCollection();
        }

        internal override void UpdateCollection(IEnumerable<Compatibility.Charting.SummaryItem> list)
        {
            // Get all ids which are currently filtered
            IEnumerable<int> filteredIds = filter.Select(i => i.Id);

            // Check if the filter is set or there are no ids
            if (Filter.Count > 0)
            {
                // Working copy of the shown items plus new filtered ones, so ranking covers items
                // not currently displayed.
                List<Compatibility.Charting.SummaryItem> updatedSummaryItems = new List<Compatibility.Charting.SummaryItem>();

                if (Values != null)
                    foreach (var i in Values)
                        updatedSummaryItems.Add(i);

                // Only update items in the filter
                foreach (Compatibility.Charting.SummaryItem item in list)
                {
                    int i = item.Id;
                    // Items outside the filter are ignored, so an empty filter leaves the list
                    // untouched.
                    if (filteredIds.Contains(i))
                    {
                        Compatibility.Charting.SummaryItem original = Values.FirstOrDefault(i2 => i2.Id == item.Id);

                        // Check if the item is already in the collection
                        if (original == null)
                            updatedSummaryItems.Add(item);
                        else
                            original.Update(item);
                    }
                }

                /*
                 * New Logic
                 * 1st Filter by volume
                 * 2nd Order
                 * 3rd Take the first 10
                 */
                var orderedList = updatedSummaryItems.Where(s => s.Volume != decimal.Zero).Where(s => s.ChangePercent != decimal.Zero).OrderBy(s => s.ChangePercent).Reverse();

                /*
                 * Renew 'Values'
                 * Check if Values[i] has changed (if yes add the changed elems) or if the new collection is bigger - set Values to list
                 */

                bool changed = false;

                // Update values or check for changes
                int j = 0;
                // Items already shown are only compared by position; j tracks the slot, so a moved
                // item marks the list for a rebuild.
                foreach (Compatibility.Charting.SummaryItem item in orderedList.Take(10))
                {
                    if (!Values.Contains(item))
                        Values.Add(item);
                    else
                        if (item.Id != Values[j].Id)
                            changed = true;
                    j++;
                }

                // Several items have changed place or there are too much items in the collection Values; clear the Collection and renew
                if ((Values.Count > 10) || (Values.Count > j) || changed)
                {
                    // Rebuilding keeps the list at ten in order, e.g. after an eleventh item was
                    // appended above.
                    Values.Clear();
                    foreach (Compatibility.Charting.SummaryItem item in orderedList.Take(10))
                        Values.Add(item);
                }
            }
        }
    }
}
