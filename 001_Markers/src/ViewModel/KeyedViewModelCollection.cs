/*
 * Keys each view model by its PersistencyId, so the collection rejects duplicate ids on add.
 */
namespace Markers.ViewModel
{
	using System;
	using System.Collections.ObjectModel;

	/// <typeparam name="T">Type of MarkersViewModel descendants</typeparam>
	public class KeyedViewModelCollection<T> : KeyedCollection<Guid, T> where T : MarkersViewModel {
		protected override Guid GetKeyForItem(T item) {
			return item.PersistencyId;
		}
	}
}
