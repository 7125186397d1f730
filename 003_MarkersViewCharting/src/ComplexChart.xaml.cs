/*
 * Hosts a chart panel and a series badge, and exposes the main axis, legend, active ticker and
 * strategy as dependency properties. Setting ActiveTicker renames the stock data series, shows the
 * badge, redraws and raises ActiveTickerChanged. The badge's date/period selector events move or
 * resize the MainAxis viewport and then redraw. For persistence, state flows into a nested
 * PersistencyAdapter built from the badge's visibility and the adapters of the panel and badge,
 * and RestoreFromAdapter pushes it back into them. The remaining operations delegate to Panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Markers.View.Charting.Axes;
using Markers.View.Charting.Panels;
using Markers.Compatibility.Charting;
using Markers.Persistency;
using Markers.View.Charting.Core.Trading;
using Markers.View.Charting.Resources;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Serialization;

 

namespace Markers.View.Charting
{
	/// <summary>
	/// Interaction logic for ComplexChart.xaml
	/// </summary>
	public partial class ComplexChart : UserControl, IPersistencyAdapterProvider<ComplexChart.PersistencyAdapter>
	{
		#region Dependency Properties

		public static readonly DependencyProperty MainAxisProperty =
			DependencyProperty.Register("MainAxis", typeof(MainAxis), typeof(ComplexChart),
			new UIPropertyMetadata(null));

		public static readonly DependencyProperty LegendProperty =
			DependencyProperty.Register("Legend", typeof(Legend), typeof(ComplexChart),
			new UIPropertyMetadata(null));

		/// <summary>
		/// Unlike the other properties, this one has a change callback that drives the badge and
		/// the redraw.
		/// </summary>
		public static readonly DependencyProperty ActiveTickerProperty =
			DependencyProperty.Register("ActiveTicker", typeof(TickerItem), typeof(ComplexChart),
				new UIPropertyMetadata(null, OnActiveTickerPropertyChanged));

		public static readonly DependencyProperty StrategyProperty =
			DependencyProperty.Register("Strategy", typeof(Strategy), typeof(ComplexChart),
			new UIPropertyMetadata(null));

		#endregion
		

		#region Properties
		
		[System.ComponentModel.Category("Markers Settings")]
		public MainAxis MainAxis
		{
			get { return (MainAxis)GetValue(MainAxisProperty); }
			set { SetValue(MainAxisProperty, value); }
		}

		[System.ComponentModel.Category("Markers Settings")]		
		public Legend Legend
		{
			get { return (Legend)GetValue(LegendProperty); }
			set { SetValue(LegendProperty, value); }
		}

		public event EventHandler<EventArgs> ActiveTickerChanged;

		[System.ComponentModel.Category("Markers Settings")]
		public TickerItem ActiveTicker
		{
			get { return (TickerItem)GetValue(ActiveTickerProperty); }
			set { SetValue(ActiveTickerProperty, value); }
		}

		/// <summary>
		/// Static dependency-property callback that forwards the new value to the instance handler.
		/// </summary>
		private static void OnActiveTickerPropertyChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{   
			(source as ComplexChart).OnActiveTickerChanged((TickerItem)(e.NewValue));
		}

		/// <summary>
		/// A non-null ticker sets the series name from the FullName and TickerName format, shows
		/// the badge and redraws. Null only collapses the badge, with no redraw.
		/// ActiveTickerChanged is raised in both cases.
		/// </summary>
		private void OnActiveTickerChanged(TickerItem value)
		{
			if (value != null)
			{
				Panel.StockDataSeries.Name = String.Format(UILabelFormats.DataSeriesBadgeHeaderFormat, value.FullName, value.TickerName);
				SeriesBadge.Visibility = Visibility.Visible;
				Panel.DrawAll(UpdateReason.ViewportItemsChanged);
			}
			else
			{
				SeriesBadge.Visibility = Visibility.Collapsed;
			}

			if (ActiveTickerChanged != null)
			{
				ActiveTickerChanged.Invoke(this, new EventArgs());
			}
		}

		[System.ComponentModel.Category("Markers Settings")]
		public Strategy Strategy
		{
			get { return (Strategy)GetValue(StrategyProperty); }
			set { SetValue(StrategyProperty, value); }
		}

		#endregion



		#region Constructors

		public ComplexChart()
		{
			InitializeComponent();
			
			SeriesBadge.Visibility = Visibility.Collapsed;
			SeriesBadge.DatePeriodSelector.PeriodChanged += new EventHandler<DatePeriodChangeEventArgs>(DatePeriodSelector_PeriodChanged);
			SeriesBadge.DatePeriodSelector.DateChanged += new EventHandler<DateChangeEventArgs>(DatePeriodSelector_DateChanged);
		}

		#endregion


		#region Methods

		public void InvalidateAxes(bool resetViewport = false)
		{
			Panel.InvalidateAxes(resetViewport, false);
		}

		public void InvalidateAxesWithoutDataLoad(bool resetViewport = false)
		{
			Panel.InvalidateAxesWithoutDataLoad(resetViewport, false);
		}
		
		protected internal void Suspend()
		{
			Panel.Suspend();
		}

		protected internal void Restore()
		{
			Panel.Restore();
		}

		/// <summary>
		/// Start moves the viewport's lower bound and passes true as the second argument; End moves
		/// the upper bound. Any other target is ignored.
		/// </summary>
		private void DatePeriodSelector_DateChanged(object sender, DateChangeEventArgs e)
		{
			DateTime date = e.Value;

			switch (e.TargetDate)
			{
				case DateChangeEventArgs.Target.Start:
					MainAxis.ResetViewportMin(date, true);
					break;
				case DateChangeEventArgs.Target.End:
					MainAxis.ResetViewportMax(date);
					break;
			}
		}

		/// <summary>
		/// Left maps to a step of -1 and Right to +1. Period shifts the whole viewport; Start
		/// changes only its min. Both are skipped when the min would drop below 0, e.g. ViewportMin
		/// 0 with Left gives -1. End passes the new max straight to ResizeViewport. A redraw
		/// follows in every case.
		/// </summary>
		private void DatePeriodSelector_PeriodChanged(object sender, DatePeriodChangeEventArgs e)
		{
			Int32 sign = e.Direction == DatePeriodChangeEventArgs.ChangeDirection.Left ? -1 : 1;
			
			switch (e.Target)
			{
				case DatePeriodChangeEventArgs.MoveTarget.Period:					
					if ((MainAxis.ViewportMin + sign) >= 0)
					{					
						MainAxis.MoveViewport(sign);
					}

					break;
				case DatePeriodChangeEventArgs.MoveTarget.Start:
					if ((MainAxis.ViewportMin + sign) >= 0)
					{
						MainAxis.ResizeViewport(MainAxis.ViewportMin + sign, MainAxis.ViewportMax);
					}

					break;
				case DatePeriodChangeEventArgs.MoveTarget.End:

					MainAxis.ResizeViewport(MainAxis.ViewportMin, MainAxis.ViewportMax + sign);
					break;
			}
			
			Panel.DrawAll(UpdateReason.PlotAreaInvalidated);
		}


		#region IPersistencyAdapterProvider Members

		/// <summary>
		/// Creates Adapter on first use and reuses it afterwards. Each child refreshes its own
		/// adapter before that adapter is read, so the stored references are current.
		/// </summary>
		public void UpdateAdapter()
		{
			if (Adapter == null)
			{
				Adapter = new PersistencyAdapter();
			}

			// Both Collapsed and Hidden count as collapsed here.
			Adapter.IsSeriesBadgeCollapsed = SeriesBadge.Visibility != Visibility.Visible;

			Panel.UpdateAdapter();
			Adapter.Panel = Panel.Adapter;

			SeriesBadge.UpdateAdapter();
			Adapter.SeriesBadge = SeriesBadge.Adapter;
		}

		/// <summary>
		/// Builds a separate snapshot from fresh child adapters and leaves the Adapter property
		/// untouched.
		/// </summary>
		public PersistencyAdapter CreateAdapter()
		{
			return new PersistencyAdapter()
			{
				IsSeriesBadgeCollapsed = SeriesBadge.Visibility != Visibility.Visible,
				Panel = Panel.CreateAdapter(),
				SeriesBadge = SeriesBadge.CreateAdapter()				
			};
		}

		/// <summary>
		/// With no Adapter, the badge keeps its current visibility and each child receives a new
		/// default adapter. Each child's adapter is assigned before its RestoreFromAdapter runs, so
		/// the child restores from the value just set.
		/// </summary>
		public void RestoreFromAdapter()
		{
			if (Adapter != null)
			{
				SeriesBadge.Visibility = Adapter.IsSeriesBadgeCollapsed ? Visibility.Collapsed : Visibility.Visible;	
			}
					
			Panel.Adapter = Adapter == null ? new ComplexChartPanel.PersistencyAdapter() : Adapter.Panel;
			Panel.RestoreFromAdapter();
			
			SeriesBadge.Adapter = Adapter == null ? new DataSeriesBadge.PersistencyAdapter() : Adapter.SeriesBadge;			
			SeriesBadge.RestoreFromAdapter();
		}

		#endregion

		#endregion

		[SerializationTarget]
		public PersistencyAdapter Adapter { get; set; }
		

		/// <summary>
		/// The explicit XML type name keeps this class apart from the nested PersistencyAdapter
		/// classes of the panel and badge, which share its class name.
		/// </summary>
		[XmlType(TypeName = "ComplexChartAdapter")]
		public class PersistencyAdapter : Persistency.PersistencyAdapter
		{
			[SerializationTarget]
			public ComplexChartPanel.PersistencyAdapter Panel { get; set; }

			[SerializationTarget]
			public DataSeriesBadge.PersistencyAdapter SeriesBadge { get; set; }

			[SerializationTarget]
			public Boolean IsSeriesBadgeCollapsed { get; set; }

		}


		/// <summary>
		/// This method and the two below delegate to Panel without adding logic.
		/// </summary>
		public void ChartClean()
		{
			Panel.ChartClean();
		}

		internal void DeleteAllChartDrawing()
		{
			Panel.DeleteAllChartDrawing();
		}

		internal void DeselectSelectedElements()
		{
			Panel.DeselectSelectedElements();
		}

		
		
	}
}
