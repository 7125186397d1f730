/*
 * Shows a header and a list of legend entries. The Header property is copied into a text block
 * each time it changes. Entries live in one collection: AddItems appends to it and sets it as the
 * list's items source, and RemoveItems and ClearItems edit that same collection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting
{
	public partial class Legend : UserControl
	{
		#region DependencyProperties

		[Category("Markers Settings")]
		public string Header {
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header",
										typeof(string),
										typeof(Legend),
										new UIPropertyMetadata(string.Empty, OnHeaderPropertyChanged));

		#endregion

		#region Dependency Properties Methods

		private static void OnHeaderPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			Legend legend = source as Legend;
			legend.OnHeaderChanged((string)e.NewValue);
		}

		private void OnHeaderChanged(string value)
		{
			HeaderBlock.Text = value;
		}

		#endregion

		/// <summary>
		/// The list control is bound to this collection only inside AddItems, so before the first
		/// AddItems call, RemoveItems and ClearItems change a collection that nothing displays.
		/// </summary>
		protected QuickObservableCollection<LegendItem> items =
			new QuickObservableCollection<LegendItem>();


		#region Constructors

		public Legend()
		{
			InitializeComponent();
		}

		#endregion

		public void AddItems(IEnumerable<LegendItem> items)
		{
			this.items.AddRange(items);
			Items.ItemsSource = this.items;
			SetColumnWidth();
		}

		private void SetColumnWidth()
		{
		}

		public void RemoveItems(IEnumerable<LegendItem> items)
		{
			this.items.RemoveRange(items);
			SetColumnWidth();
		}

		public void ClearItems()
		{
			items.Clear();
		}
	}
}
