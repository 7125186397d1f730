/*
 * Hosts one indicator series together with user drawings and marker lines in a chart panel, draws
 * them, and saves or restores them through a nested adapter. Assigning Indicator moves it into the
 * panel: it becomes the first chart element and its legend items join the panel legend.
 * UpdateAdapter refills the panel's long-lived Adapter with the elements' own adapter objects.
 * CreateAdapter builds a fresh adapter from clones and leaves Adapter alone. RestoreFromAdapter
 * reads Adapter back: it picks the indicator's adapter from the slot that matches its type, maps
 * saved marker lines onto the existing non-anchored ones in order, and creates new drawing
 * elements for every saved entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Xml.Serialization;
using Markers.Base;
using Markers.Persistency;
using Markers.Persistency.Adapters;
using Markers.View.Charting.Drawings;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Indicators;
using Markers.View.Charting.Series;

namespace Markers.View.Charting.Panels
{
	#region Class StandalonePanel
	public class StandalonePanel : ChartPanel
	{
		#region Public Properties and Attributes


		/// <summary>
		/// With no indicator, Scales falls back to 1.
		/// </summary>
		public int Scales => Indicator != null ? Indicator.Scales : 1;

		/// <summary>
		/// Current Indicator of the panel
		/// </summary>
		[Category("Markers Settings")]
		public IndicatorSeries Indicator
		{
			get => (IndicatorSeries)GetValue(IndicatorProperty);
			set => SetValue(IndicatorProperty, value);
		}

		/// <summary><see cref="DependencyProperty"/> as the backing store for Indicator.
		/// This enables animation, styling, binding, etc...</summary>
		public static readonly DependencyProperty IndicatorProperty =
			DependencyProperty.Register("Indicator", typeof(IndicatorSeries), typeof(StandalonePanel), new UIPropertyMetadata(null, OnIndicatorPropertyChanged));

		#region Method OnIndicatorPropertyChanged

		/// <summary>
		/// Static dependency-property callback that forwards to the instance method. If the source
		/// is not a StandalonePanel, the change is ignored.
		/// </summary>
		private static void OnIndicatorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			(source as StandalonePanel)?.OnIndicatorChanged((IndicatorSeries)e.OldValue, (IndicatorSeries)e.NewValue);
		}

		#endregion

		#region Method OnIndicatorChanged

		/// <summary>
		/// Invoked when the indicator of the chart has changed.
		/// </summary>
		/// <param name="oldValue">The old Indicator</param>
		/// <param name="newValue">The new Indicator.</param>
		protected virtual void OnIndicatorChanged(IndicatorSeries oldValue, IndicatorSeries newValue)
		{
			// A legend is required whenever an indicator is added or removed. Going from null to
			// null passes even without a legend.
			if ((oldValue != null || newValue != null) && Legend == null)
				throw new InvalidOperationException();

			// The old indicator's legend items and element are removed before the new one is
			// inserted, so the legend never holds items from both.
			if (oldValue != null)
			{
				Legend.RemoveItems(oldValue.LegendItems);
				RemoveChartElement(oldValue);
			}

			if (newValue != null)
			{
				// Index 0 places the indicator first in ChartElements.
				InsertChartElement(0, newValue);
				Legend.AddItems(newValue.LegendItems);
			}
		}

		#endregion

		/// <summary>
		/// Created in the constructor, filled by UpdateAdapter and read by RestoreFromAdapter.
		/// </summary>
		[SerializationTarget]
		public PersistencyAdapter Adapter { get; set; }

		#endregion

		/// <summary>
		/// Draws the content.
		/// </summary>
		/// <param name="g">The grapics context.</param>
		/// <param name="reason">The update reason.</param>
		protected override void DrawContent(Graphics g, UpdateReason reason)
		{
            // The indicator is drawn before the other elements so they appear on top of it.
            Indicator?.Draw(g, reason);

            // An element is skipped when it is being grabbed, when it is one of several selected
            // drawings, or when the panel has no charting source. The last case skips every
            // element.
            foreach (var chartElement in ChartElements)
			{
				if (GrabbedElement == chartElement)
					continue;

				if (SelectedChartDrawings.Count > 1 && SelectedChartDrawings.Contains(chartElement as ChartDrawing))
					continue;

				if (!HasChartingSource)
					continue;

				// In a panel that follows the pointer of another, no element keeps a hover highlight.
				if(this.StatusInGroup == HierarchyStatus.Follow)
					chartElement.IsHitTested = false;
				// Every element is drawn with PlotAreaInvalidated, whatever reason DrawContent
				// itself received.
				chartElement.Draw(g, UpdateReason.PlotAreaInvalidated);
			}

			// Draw top line ( required for splitters between panels )
			g.DrawLine(new Pen(Brushes.Black, 1), 0, 0, PlotRect.Width, 0);
		}

		/// <summary>
		/// Updates the pointer position.
		/// </summary>
		/// <param name="p">The new pointer position.</param>
		protected override void UpdatePointerPosition(System.Windows.Point p)
		{
			// Without a main axis the whole update is skipped, including the base update.
			if (MainAxis == null)
				return;

			base.UpdatePointerPosition(p);

			// Rounds X to the nearest whole position for non-negative values. For example, 12.5
			// becomes 13 and 12.4 becomes 12.
			var pos = (int)(PointerPosition.X + 0.5);
			// Legend values and the header change only when the axis pointer type ranks above
			// Hidden in the PointerType order.
			if (MainAxis.CurrentPointerType > PointerType.Hidden)
			{
				Indicator?.UpdateLegend(pos);

                if (Legend != null)
				{
					Legend.Header = MainAxis.GetValueXToString(pos, true);
				}
			}
		}

        public StandalonePanel() : base()
        {
            // Adapter is created here so that UpdateAdapter and RestoreFromAdapter can use it
            // without a null check.
            Adapter = new PersistencyAdapter();
        }

		#region Method GetMinMaxSeriesValues

		/// <summary>
		/// Gets the min/max values of the series of the panel.
		/// </summary>
		/// <returns>Returns an PointF structure containing the min/max values for y-axis.</returns>
		public override PointF GetMinMaxSeriesValues()
		{
			// The starting values clamp the result: max never drops below 0 and min never rises
			// above 1000000. A visible indicator range of 3..8 gives (3, 8), and -10..-2 gives
			// (-10, 0). With no indicator the result is (1000000, 0). X carries the min and Y
			// carries the max.
			var max = 0f;
			var min = 1000000f;

			if (Indicator != null)
			{
				max = (float)Math.Max(max, Indicator.GetVisibleMaxYValue());
				min = (float)Math.Min(min, Indicator.GetVisibleMinYValue());
			}

			return new PointF(min, max);
		}

		#endregion

		#region Method UpdateIndicators

		/// <summary>
		/// Updates the indicators of the ChartPanel.
		/// </summary>
		public override void UpdateIndicators(bool isHistoricalUpdate = true)
		{
			Indicator?.Update(isHistoricalUpdate: isHistoricalUpdate);
		}

		#endregion

		#region Method UpdateAdapter

		/// <summary>
		/// Updates the Persistency Adapter to reflect the current state of the panel.
		/// </summary>
		public override void UpdateAdapter()
		{
			// The element lists are nulled first, so after this call a list exists only for
			// element kinds present now. The indicator slots are not touched by ClearLists, so a
			// slot written by an earlier call keeps its value.
			ClearLists();

			foreach (var el in ChartElements)
			{
				// MarkerLine persistency
				if (el is MarkerLine)
				{
					// The list is created before the anchored check. A panel whose marker lines
					// are all anchored still saves an empty, non-null list, and RestoreFromAdapter
					// then enters its marker-line loop.
					if (Adapter.MarkerLines == null)
						Adapter.MarkerLines = new List<MarkerLine.PersistencyAdapter>();
					var ml = el as MarkerLine;

					if (ml.IsAnchored)
						continue;

					// The list receives the element's own Adapter object, not a Clone as in
					// CreateAdapter. The element refreshes it through UpdateAdapter before it is
					// added.
					var adapter = ml.Adapter;
					ml.UpdateAdapter();
					Adapter.MarkerLines.Add(adapter);
				}

				// Drawings persistency
				if (el is ChartDrawing)
				{
					// Both Fibonacci kinds share one list typed as Fibonacci.PersistencyAdapter.
					// On restore each entry's Type decides which class is rebuilt.
					if (el is Fibonacci || el is FibonacciVertical)
					{
						if (Adapter.Fibonaccis == null)
							Adapter.Fibonaccis = new List<Fibonacci.PersistencyAdapter>();

						Fibonacci.PersistencyAdapter adapter;

						if (el is Fibonacci)
						{
							var fibonacci = el as Fibonacci;
							adapter = fibonacci.Adapter;
							fibonacci.UpdateAdapter();
						}
						else
						{
							var fib = el as FibonacciVertical;
							adapter = fib.Adapter;
							fib.UpdateAdapter();
						}

						Adapter.Fibonaccis.Add(adapter);
					}
					else if (el is Text)
					{
						if (Adapter.Texts == null)
							Adapter.Texts = new List<Text.PersistencyAdapter>();

						var text = el as Text;
						var adapter = text.Adapter;
						text.UpdateAdapter();

						Adapter.Texts.Add(adapter);
					}
					else if (el is HorizontalLine)
					{
						if (Adapter.HorizontalLines == null)
							Adapter.HorizontalLines = new List<HorizontalLine.PersistencyAdapter>();

						var hl = el as HorizontalLine;
						var adapter = hl.Adapter;
						hl.UpdateAdapter();

						Adapter.HorizontalLines.Add(adapter);
					}
					else if (el is HorizontalParallel)
					{
						if (Adapter.HorizontalParallels == null)
							Adapter.HorizontalParallels = new List<HorizontalParallel.PersistencyAdapter>();

						var parallel = el as HorizontalParallel;
						var adapter = parallel.Adapter;
						parallel.UpdateAdapter();

						Adapter.HorizontalParallels.Add(adapter);
					}
					else
					{
						// Checks run in order: Fibonacci kinds, Text, HorizontalLine,
						// HorizontalParallel. Any other ChartDrawing lands in the generic Drawings
						// list, and RestoreFromAdapter recreates it from its Type.
						if (Adapter.Drawings == null)
							Adapter.Drawings = new List<ChartDrawing.PersistencyAdapter>();

						var drawing = el as ChartDrawing;
						var adapter = drawing.Adapter;
						drawing.UpdateAdapter();

						Adapter.Drawings.Add(adapter);
					}
				}
			}

			#region Indicators Persistency

			// The indicator's adapter goes into the slot chosen by its type. RSI, PVO and TRIX
			// share Indicator2Period, and PPO uses Indicator3Period. Any other type, or no
			// indicator, goes to Adapter.Indicator, which becomes null when there is no indicator.
			// RestoreFromAdapter uses the same type chain, so each indicator reads back the slot
			// it wrote.
			if (Indicator is RSI)
				Adapter.Indicator2Period = ((RSI)Indicator).Adapter;
			else if (Indicator is PVO)
				Adapter.Indicator2Period = ((PVO)Indicator).Adapter;
			else if (Indicator is TRIX)
				Adapter.Indicator2Period = ((TRIX)Indicator).Adapter;
			else if (Indicator is PPO)
				Adapter.Indicator3Period = ((PPO)Indicator).Adapter;
			else if (Indicator is ADX)
				Adapter.AdxAdapter = ((ADX)Indicator).Adapter;
			else if (Indicator is ATR)
				Adapter.AtrAdapter = ((ATR)Indicator).Adapter;
			else if (Indicator is MACD)
				Adapter.MacdAdapter = ((MACD)Indicator).Adapter;
			else if (Indicator is Stochastic)
				Adapter.StochasticAdapter = ((Stochastic)Indicator).Adapter;
			else if (Indicator is Volume)
				Adapter.VolumeAdapter = ((Volume)Indicator).Adapter;
			else
				Adapter.Indicator = Indicator?.Adapter;

			// The adapter reference stored above is refreshed afterwards by the indicator's own
			// UpdateAdapter.
			Indicator?.UpdateAdapter();

			#endregion
		}

		#endregion

		#region Method CreateAdapter

		/// <summary>
		/// Creates the persistency adapter to persist data for this panel.
		/// </summary>
		/// <returns>A <see cref="PersistencyAdapter"/></returns>
		public PersistencyAdapter CreateAdapter()
		{
			// Builds a new adapter. Each drawing still refreshes its own adapter through
			// UpdateAdapter, but the panel's Adapter property is left unchanged.
			var adapter = new PersistencyAdapter();

			foreach (var el in ChartElements)
			{
				// MarkerLine persistency
				if (el is MarkerLine)
				{
					if (adapter.MarkerLines == null)
						adapter.MarkerLines = new List<MarkerLine.PersistencyAdapter>();
					var ml = el as MarkerLine;

					if (ml.IsAnchored)
						continue;

					var a = ml.CreateAdapter();
					adapter.MarkerLines.Add(a);
				}

				// Drawings persistency
				if (el is ChartDrawing)
				{
					if (el is Fibonacci || el is FibonacciVertical)
					{
						if (adapter.Fibonaccis == null)
							adapter.Fibonaccis = new List<Fibonacci.PersistencyAdapter>();

						Fibonacci.PersistencyAdapter adapt;

						if (el is Fibonacci)
						{
							// The drawing's adapter is refreshed first so that the clone reflects
							// its current state. The clone, not the element's own object, goes
							// into the new adapter.
							var fibonacci = (el as Fibonacci); fibonacci.UpdateAdapter();
							adapt = fibonacci.Adapter.Clone() as Fibonacci.PersistencyAdapter;
						}
						else
						{
							var fib = el as FibonacciVertical; fib.UpdateAdapter();
							adapt = fib.Adapter.Clone() as Fibonacci.PersistencyAdapter;
						}

						adapter.Fibonaccis.Add(adapt);
					}
					else if (el is Text)
					{
						if (adapter.Texts == null)
							adapter.Texts = new List<Text.PersistencyAdapter>();

						var text = el as Text;
						text.UpdateAdapter();
						var adapt = text.Adapter.Clone() as Text.PersistencyAdapter;

						adapter.Texts.Add(adapt);
					}
					else if (el is HorizontalLine)
					{
						if (adapter.HorizontalLines == null)
							adapter.HorizontalLines = new List<HorizontalLine.PersistencyAdapter>();

						var hl = el as HorizontalLine;
						hl.UpdateAdapter();
						var adapt = hl.Adapter.Clone() as HorizontalLine.PersistencyAdapter;

						adapter.HorizontalLines.Add(adapt);
					}
					else if (el is HorizontalParallel)
					{
						if (adapter.HorizontalParallels == null)
							adapter.HorizontalParallels = new List<HorizontalParallel.PersistencyAdapter>();

						var parallel = el as HorizontalParallel;
						parallel.UpdateAdapter();
						var adapt = parallel.Adapter.Clone() as HorizontalParallel.PersistencyAdapter;

						adapter.HorizontalParallels.Add(adapt);
					}
					else
					{
						if (adapter.Drawings == null)
							adapter.Drawings = new List<ChartDrawing.PersistencyAdapter>();

						var chartDrawing = el as ChartDrawing;
						chartDrawing.UpdateAdapter();
						var adapt = chartDrawing.Adapter.Clone() as ChartDrawing.PersistencyAdapter;

						adapter.Drawings.Add(adapt);
					}
				}
			}

			#region Indicators Persistency

			// A fresh adapter gets exactly one indicator slot filled. The final branch calls
			// Indicator directly, so this method expects an indicator to be set.
			if (Indicator is RSI)
				adapter.Indicator2Period = ((RSI)Indicator).CreateAdapter();
			else if (Indicator is PVO)
				adapter.Indicator2Period = ((PVO)Indicator).CreateAdapter();
			else if (Indicator is TRIX)
				adapter.Indicator2Period = ((TRIX)Indicator).CreateAdapter();
			else if (Indicator is PPO)
				adapter.Indicator3Period = ((PPO)Indicator).CreateAdapter();
			else if (Indicator is ADX)
				adapter.AdxAdapter = ((ADX)Indicator).CreateAdapter();
			else if (Indicator is ATR)
				adapter.AtrAdapter = ((ATR)Indicator).CreateAdapter();
			else if (Indicator is MACD)
				adapter.MacdAdapter = ((MACD)Indicator).CreateAdapter();
			else if (Indicator is Stochastic)
				adapter.StochasticAdapter = ((Stochastic)Indicator).CreateAdapter();
			else if (Indicator is Volume)
				adapter.VolumeAdapter = ((Volume)Indicator).CreateAdapter();
			else
				adapter.Indicator = Indicator.CreateAdapter();

			#endregion

			return adapter;
		}

		#endregion

		#region Method ClearLists

		/// <summary>
		/// Clears and nulls the six drawing and marker-line lists of Adapter. The indicator slots
		/// are left as they are.
		/// </summary>
		private void ClearLists()
		{
			if (Adapter.Fibonaccis != null)
			{
				Adapter.Fibonaccis.Clear();
				Adapter.Fibonaccis = null;
			}

			if (Adapter.Texts != null)
			{
				Adapter.Texts.Clear();
				Adapter.Texts = null;
			}

			if (Adapter.HorizontalLines != null)
			{
				Adapter.HorizontalLines.Clear();
				Adapter.HorizontalLines = null;
			}
			if (Adapter.HorizontalParallels != null)
			{
				Adapter.HorizontalParallels.Clear();
				Adapter.HorizontalParallels = null;
			}

			if (Adapter.Drawings != null)
			{
				Adapter.Drawings.Clear();
				Adapter.Drawings = null;
			}

			if (Adapter.MarkerLines != null)
			{
				Adapter.MarkerLines.Clear();
				Adapter.MarkerLines = null;
			}
		}

		#endregion

		#region Method RestoreFromAdapter

		/// <summary>
		/// Restores the state of the panel from the persistency adapter.
		/// </summary>
		public override void RestoreFromAdapter()
		{
			#region Restoring Indicators from Persistency

			// The indicator must be set here, because the fallback branch and the
			// RestoreFromAdapter call after the chain both use it without a null check.
			if (Indicator is RSI)
				((RSI)Indicator).Adapter = Adapter.Indicator2Period;
			else if (Indicator is PVO)
				((PVO)Indicator).Adapter = Adapter.Indicator2Period;
			else if (Indicator is TRIX)
				((TRIX)Indicator).Adapter = Adapter.Indicator2Period;
			else if (Indicator is PPO)
				((PPO)Indicator).Adapter = Adapter.Indicator3Period;
			else if (Indicator is ADX)
				((ADX)Indicator).Adapter = Adapter.AdxAdapter;
			else if (Indicator is ATR)
				((ATR)Indicator).Adapter = Adapter.AtrAdapter;
			else if (Indicator is MACD)
				((MACD)Indicator).Adapter = Adapter.MacdAdapter;
			else if (Indicator is Stochastic)
				((Stochastic)Indicator).Adapter = Adapter.StochasticAdapter;
			else if (Indicator is Volume)
				((Volume)Indicator).Adapter = Adapter.VolumeAdapter;
			else
				Indicator.Adapter = Adapter.Indicator;

			Indicator.RestoreFromAdapter();

			#endregion

			// Restoration of MarkerLines starts here
			if (Adapter.MarkerLines != null)
			{
				var j = -1;
				for (var i = 0; i < MarkerLines.Count; i++)
				{
					j++;
					if (MarkerLines[i].IsAnchored)
					{
						j--;
						continue;
					}
					MarkerLines[i].Adapter = Adapter.MarkerLines[j];
					MarkerLines[i].RestoreFromAdapter();
				}
			}

			// Restoration of the Drawings starts here
			if (Adapter.Drawings != null)
			{
				foreach (var el in Adapter.Drawings)
				{
					// Each saved drawing becomes a new element built from its Type. It gets a
					// fresh UndoId, restores from its adapter, and is appended. Existing drawings
					// are not removed here.
					var drawing = el.Type.ToChartDrawing(this);
					drawing.UndoId = Guid.NewGuid();

					drawing.Adapter = el;
					drawing.RestoreFromAdapter();

					AddChartElement(drawing);
				}
			}

			if (Adapter.Fibonaccis != null)
			{
				foreach (var el in Adapter.Fibonaccis)
				{
					// The shared Fibonaccis list holds both kinds. Type selects FibonacciVertical,
					// and every other entry is cast to Fibonacci.
					if (el.Type == DrawingType.FibonacciVertical)
					{
						var fibonacciVertical = (FibonacciVertical)el.Type.ToChartDrawing(this);
						fibonacciVertical.UndoId = Guid.NewGuid();

						fibonacciVertical.Adapter = el;
						fibonacciVertical.RestoreFromAdapter();

						AddChartElement(fibonacciVertical);
					}
					else
					{
						var fibonacci = (Fibonacci)el.Type.ToChartDrawing(this);
						fibonacci.UndoId = Guid.NewGuid();

						fibonacci.Adapter = el;
						fibonacci.RestoreFromAdapter();

						AddChartElement(fibonacci);
					}
				}
			}


			if (Adapter.Texts != null)
			{
				foreach (var el in Adapter.Texts)
				{
					var text = (Text)el.Type.ToChartDrawing(this);
					text.UndoId = Guid.NewGuid();

					text.Adapter = el;
					text.RestoreFromAdapter();

					AddChartElement(text);
				}
			}

			if (Adapter.HorizontalLines != null)
			{
				foreach (var el in Adapter.HorizontalLines)
				{
					var hl = (HorizontalLine)el.Type.ToChartDrawing(this);
					hl.UndoId = Guid.NewGuid();

					hl.Adapter = el;
					hl.RestoreFromAdapter();

					AddChartElement(hl);
				}
			}

			if (Adapter.HorizontalParallels != null)
			{
				foreach (var el in Adapter.HorizontalParallels)
				{
					var parallel = (HorizontalParallel)el.Type.ToChartDrawing(this);
					parallel.UndoId = Guid.NewGuid();

					parallel.Adapter = el;
					parallel.RestoreFromAdapter();

					AddChartElement(parallel);
				}
			}

			#region Finalizing

			// Once everything is restored, the indicators are recomputed as a historical update
			// and the cursor is restored.
			UpdateIndicators();
			RestoreCursor();

			#endregion
		}

		#endregion

		#region PersistencyAdapter Class

		/// <summary>
		/// The StandalonePanel PersistencyAdapter.
		/// </summary>
		[XmlType("StandalonePanelAdapter")]
		public new class PersistencyAdapter : ChartPanel.PersistencyAdapter
		{
			/// <summary>
			/// Serialized under the XML type name StandalonePanelAdapter. MarkerLines and the
			/// indicator slots sit beside the drawing lists that ClearLists resets.
			/// </summary>
			[SerializationTarget]
			public List<MarkerLine.PersistencyAdapter> MarkerLines { get; set; }

			[SerializationTarget]
			public IndicatorSeries.PersistencyAdapter Indicator { get; set; }

			/// <summary>
			/// Shared by RSI, PVO and TRIX, so it holds only the one of them that was saved last.
			/// </summary>
			[SerializationTarget]
			public PersistencyAdapter2Period Indicator2Period { get; set; }

			/// <summary>
			/// Written and read only for PPO.
			/// </summary>
			[SerializationTarget]
			public PersistencyAdapter3Period Indicator3Period { get; set; }

			[SerializationTarget]
			public ADX.PersistencyAdapter AdxAdapter { get; set; }

			[SerializationTarget]
			public ATR.PersistencyAdapter AtrAdapter { get; set; }

			[SerializationTarget]
			public MACD.PersistencyAdapter MacdAdapter { get; set; }

			[SerializationTarget]
			public Stochastic.PersistencyAdapter StochasticAdapter { get; set; }

			[SerializationTarget]
			public Volume.PersistencyAdapter VolumeAdapter { get; set; }
		}

		#endregion
	}

	#endregion
}
