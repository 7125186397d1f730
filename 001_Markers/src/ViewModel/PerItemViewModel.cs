/*
 * Abstract base for view models tied to one market ticker that keeps the ticker and its resolved
 * data-store item in step and persists them through an XML-serializable adapter. Setting
 * MarketItem looks up the store item by ticker id and passes it to subclasses through
 * UpdateMarketItem. UpdateAdapter copies the ticker and id into Adapter before saving;
 * RestoreFromAdapter reads them back and then replaces Adapter.
 */
namespace Markers.ViewModel
{
	using System;

	using Markers.Model;
	using Markers.Compatibility.Charting;
	using Markers.Persistency;
	using System.Xml.Serialization;

	public abstract class PerItemViewModel : MarkersViewModel, IPersistencyAdapterProvider<PerItemViewModel.PersistencyAdapter> {
		#region Fields 
		protected Markers.Model.IStockMarketItem marketItem;
		protected TickerItem marketItemTicker;
		#endregion Fields 

		#region Properties 
		/// <summary>
		/// Serializable object.
		/// </summary>
		public PerItemViewModel.PersistencyAdapter Adapter { get; set; }

		public TickerItem MarketItem {
			get { return marketItemTicker; }
			set {
				if (marketItemTicker == value)
					return;

				marketItemTicker = value;
				// A null ticker passes null; otherwise the item is whatever TryGetStockMarketItem
				// returns for the ticker's id.
				UpdateMarketItem(value == null ? null : DataStore.Instance.TryGetStockMarketItem(value.Id));
				OnPropertyChanged("MarketItem");
			}
		}

		protected abstract void UpdateMarketItem(IStockMarketItem newValue);

		#endregion Properties

		#region Constructors 
		public PerItemViewModel() {
			Adapter = new PersistencyAdapter();
		}
		#endregion Constructors

		#region Methods

		#region IPersistencyAdapterProvider Members

		public override void UpdateAdapter() {
			Adapter.MarketItem = MarketItem;
			Adapter.PersistencyId = PersistencyId.ToString();
		}

		public override void RestoreFromAdapter() {
			// Adapter.PersistencyId must hold a Guid string, as UpdateAdapter writes it.
			PersistencyId = new Guid(Adapter.PersistencyId);
			// Assigns through the property so UpdateMarketItem and the change notification both
			// run.
			MarketItem = Adapter.MarketItem;
			// Later saves start from an empty adapter.
			Adapter = new PersistencyAdapter();
		}
		#endregion

		#endregion Methods
		#region PersistencyAdapter
		[XmlType(TypeName = "PerItemAdapter")]
		public class PersistencyAdapter : MarkersViewModel.PersistencyAdapter {

			[SerializationTarget]
			public TickerItem MarketItem { get; set; }

			[SerializationTarget]
			public bool IsVisibleGridLine { get; set; }

			[SerializationTarget]
			public string BidsBackgroundColorString { get; set; }

			[SerializationTarget]
			public string AsksBackgroundColorString { get; set; }

			[SerializationTarget]
			public string FontFamily { get; set; }

			[SerializationTarget]
			public int FontSize { get; set; }
		}
		#endregion PersistencyAdapter
	}
}
