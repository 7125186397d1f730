/*
 * Keeps bounded undo and redo histories for chart drawings and, separately, for a chart group's
 * instrument state. Each history is a pair of lists used as stacks, with the next entry to apply
 * at the end. Recording a new step clears that kind's redo list, appends to its undo list, and
 * drops the oldest entry once there are more than 100 drawing steps or 10 instrument steps. Undo
 * and redo read the last entry, push a snapshot of the current state onto the opposite list, hand
 * the entry to the ChartPanel or ChartGroup that applies it, and then remove it. UndoRedoEventArgs
 * reports the four list sizes.
 */
using System.Collections.Generic;

using Markers.View.Charting.Drawings;
using Markers.View.Charting.Panels;
using Markers.Compatibility.Charting;
using System.Linq;

namespace Markers.View.Charting
{
    /// <summary>
    /// The drawing and instrument histories never touch each other: a drawing undo or redo uses
    /// only the two drawing lists, and the instrument calls use only the two instrument lists.
    /// </summary>
    public class UndoRedo
    {
        #region V a r i a b l e s

        /// <summary>
        /// Drawing undo stack, oldest entry at index 0 and next to undo at the end;
        /// AddChartDrawingUndo trims it to 100 entries.
        /// </summary>
        private List<ChartDrawingUndoRedo> ChartDrawingUndoList { get; set; }

        /// <summary>
        /// Drawing redo stack, filled only by ChartDrawingUndo and emptied by either
        /// AddChartDrawingUndo overload, so redo is possible only after one or more undos with no
        /// new step recorded since.
        /// </summary>
        private List<ChartDrawingUndoRedo> ChartDrawingRedoList { get; set; }

        /// <summary>
        /// Instrument undo stack of chart group adapters and tickers; AddInstrumentumUndo trims it
        /// to 10 entries.
        /// </summary>
        private List<InstrumentUndoRedo> InstrumentumUndoList { get; set; }

        /// <summary>
        /// Instrument redo stack, filled only by InstrumentumUndo and emptied by
        /// AddInstrumentumUndo.
        /// </summary>
        private List<InstrumentUndoRedo> InstrumentumRedoList { get; set; }

        #endregion V a r i a b l e s

        #region C o n s t r u c t o r ( s )

        /// <summary>
        /// All four lists start empty, so every undo or redo call does nothing until a step is
        /// recorded.
        /// </summary>
        public UndoRedo()
        {
            ChartDrawingUndoList = new List<ChartDrawingUndoRedo>();
            ChartDrawingRedoList = new List<ChartDrawingUndoRedo>();
			InstrumentumUndoList = new List<InstrumentUndoRedo>();
			InstrumentumRedoList = new List<InstrumentUndoRedo>();
        }

        #endregion C o n s t r u c t o r ( s )

        #region C h a r t D r a w i n g
        /// <summary>
        /// chart drawing undo
        /// </summary>
        public void ChartDrawingUndo()
        {
            // On an empty undo list the call does nothing; the redo list and the host are left
            // untouched.
            if (ChartDrawingUndoList.Count > 0)
            {
                // The entry is only read here and is removed at the end, after the host has
                // applied it.
                ChartDrawingUndoRedo item = ChartDrawingUndoList[ChartDrawingUndoList.Count - 1];
                // For every operation except Create, the redo snapshot is taken before
                // UndoChartDrawing runs, so it records the drawing as it stood before this undo
                // was applied.
                if (item.Operation != ChartDrawingOperationType.Create)
                {
                    // The live drawing is found by the entry's UndoId. If nothing is found, no
                    // redo entry is pushed, but the host call and the removal still happen. For
                    // example, with 3 undo and 0 redo entries, the counts become 2 and 0.
                    var current = item.Host.GetChartDarwing(item.ChartDrawingUndoId);
                    if (current != null)
                    {
                        // Each concrete type is checked before the final else, which falls back to
                        // the base adapter (FibonacciVertical's own adapter, which hides the base
                        // one, is cloned there). A new drawing subtype whose adapter needs a typed
                        // clone has to be added to every one of these chains, in undo, redo and
                        // both add methods.
                        if (current is Fibonacci)
                        {
                            var chartDrawing = current as Fibonacci;
                            chartDrawing.UpdateAdapter();

                            // Only the adapter and UndoId come from the live drawing; Operation
                            // and Host are carried over from the undo entry, so the matching redo
                            // is sent to the same panel.
                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Fibonacci.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (current is Text)
                        {
                            var chartDrawing = current as Text;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Text.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (current is HorizontalLine)
                        {
                            var chartDrawing = current as HorizontalLine;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalLine.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (current is HorizontalParallel)
                        {
                            var chartDrawing = current as HorizontalParallel;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalParallel.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else
                        {
                            current.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (ChartDrawing.PersistencyAdapter)(current is FibonacciVertical ? ((FibonacciVertical)current).Adapter.Clone() : current.Adapter.Clone()),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                    }
                }

                // The host applies the entry. Its return value is used only in the Create case
                // below and is ignored for other operations.
                var chartDrawingUndoItem = item.Host.UndoChartDrawing(item);

                // For Create, the snapshot comes from the drawing the host returns, taken after
                // the undo has been applied. A null return pushes no redo entry.
                if (item.Operation == ChartDrawingOperationType.Create)
                {
                    if (chartDrawingUndoItem != null)
                    {
                        if (chartDrawingUndoItem is Fibonacci)
                        {
                            var chartDrawing = chartDrawingUndoItem as Fibonacci;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Fibonacci.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (chartDrawingUndoItem is Text)
                        {
                            var chartDrawing = chartDrawingUndoItem as Text;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Text.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (chartDrawingUndoItem is HorizontalLine)
                        {
                            var chartDrawing = chartDrawingUndoItem as HorizontalLine;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalLine.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (chartDrawingUndoItem is HorizontalParallel)
                        {
                            var chartDrawing = chartDrawingUndoItem as HorizontalParallel;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalParallel.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else
                        {
                            chartDrawingUndoItem.UpdateAdapter();

                            ChartDrawingRedoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (ChartDrawing.PersistencyAdapter)(chartDrawingUndoItem is FibonacciVertical ? ((FibonacciVertical)chartDrawingUndoItem).Adapter.Clone() : chartDrawingUndoItem.Adapter.Clone()),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                    }
                }

                // List.Remove finds the entry by equality, searching from the front, rather than
                // by index. It runs even when no redo entry was pushed.
                ChartDrawingUndoList.Remove(item);
            }
        }

        /// <summary>
        /// chart drawing redo
        /// </summary>
        public void ChartDrawingRedo()
        {
            // Mirror of ChartDrawingUndo with the two lists swapped. On an empty redo list nothing
            // happens.
            if (ChartDrawingRedoList.Count > 0)
            {
                // The top redo entry is read here and removed at the end, after RedoChartDrawing
                // has used it.
                ChartDrawingUndoRedo item = ChartDrawingRedoList[ChartDrawingRedoList.Count - 1];

                // For operations other than Create, the new undo entry snapshots the drawing
                // before the host reapplies the step.
                if (item.Operation != ChartDrawingOperationType.Create)
                {
                    // If the drawing with this UndoId is not found, no undo entry is pushed, and
                    // the host call and removal still run.
                    var current = item.Host.GetChartDarwing(item.ChartDrawingUndoId);
                    if (current != null)
                    {
                        if (current is Fibonacci)
                        {
                            var chartDrawing = current as Fibonacci;
                            chartDrawing.UpdateAdapter();

                            // The undo list is not trimmed here. Each undo or redo call moves at
                            // most one entry between the lists, and an add clears the redo list,
                            // so the two drawing lists together never hold more than 100 entries.
                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Fibonacci.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (current is Text)
                        {
                            var chartDrawing = current as Text;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Text.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (current is HorizontalLine)
                        {
                            var chartDrawing = current as HorizontalLine;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalLine.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (current is HorizontalParallel)
                        {
                            var chartDrawing = current as HorizontalParallel;
                            chartDrawing.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalParallel.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else
                        {
                            current.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (ChartDrawing.PersistencyAdapter)(current is FibonacciVertical ? ((FibonacciVertical)current).Adapter.Clone() : current.Adapter.Clone()),
                                ChartDrawingUndoId = current.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                    }
                }

                // The host reapplies the entry. Its return value matters only for Create, where it
                // supplies the drawing to snapshot.
                var chartDrawingUndoItem = item.Host.RedoChartDrawing(item);

                // For Create, the undo entry is built from the drawing the host returns after the
                // redo. A null return records nothing.
                if (item.Operation == ChartDrawingOperationType.Create)
                {
                    if (chartDrawingUndoItem != null)
                    {
                        if (chartDrawingUndoItem is Fibonacci)
                        {
                            var chartDrawing = chartDrawingUndoItem as Fibonacci;
                            chartDrawingUndoItem.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Fibonacci.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (chartDrawingUndoItem is Text)
                        {
                            var chartDrawing = chartDrawingUndoItem as Text;
                            chartDrawingUndoItem.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (Text.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (chartDrawingUndoItem is HorizontalLine)
                        {
                            var chartDrawing = chartDrawingUndoItem as HorizontalLine;
                            chartDrawingUndoItem.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalLine.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else if (chartDrawingUndoItem is HorizontalParallel)
                        {
                            var chartDrawing = chartDrawingUndoItem as HorizontalParallel;
                            chartDrawingUndoItem.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (HorizontalParallel.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                        else
                        {
                            chartDrawingUndoItem.UpdateAdapter();

                            ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                            {
                                Adapter = (ChartDrawing.PersistencyAdapter)(chartDrawingUndoItem is FibonacciVertical ? ((FibonacciVertical)chartDrawingUndoItem).Adapter.Clone() : chartDrawingUndoItem.Adapter.Clone()),
                                ChartDrawingUndoId = chartDrawingUndoItem.UndoId,
                                Operation = item.Operation,
                                Host = item.Host
                            });
                        }
                    }
                }

                // The redo entry is removed last, after the host call and any push onto the undo
                // list have finished.
                ChartDrawingRedoList.Remove(item);
            }
        }

        /// <summary>
        /// add chart drawing to undo list
        /// </summary>
        public void AddChartDrawingUndo(ChartDrawing item, ChartDrawingOperationType operation, ChartPanel host)
        {
            // Recording any new step discards all redo entries before the new undo entry is
            // pushed.
            ChartDrawingRedoList.Clear();

            // In every branch UpdateAdapter runs on the drawing before its adapter is cloned, so
            // the stored snapshot is taken after that call.
            if (item is Fibonacci)
            {
                var chartDrawing = item as Fibonacci;
                chartDrawing.UpdateAdapter();

                // The entry records the operation and host panel passed in by the caller.
                // UndoChartDrawing later receives this same entry.
                ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                {
                    Adapter = (Fibonacci.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                    ChartDrawingUndoId = chartDrawing.UndoId,
                    Operation = operation,
                    Host = host
                });
            }
            else if (item is Text)
            {
                var chartDrawing = item as Text;
                item.UpdateAdapter();

                ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                {
                    Adapter = (Text.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                    ChartDrawingUndoId = chartDrawing.UndoId,
                    Operation = operation,
                    Host = host
                });
            }
            else if (item is HorizontalLine)
            {
                var chartDrawing = item as HorizontalLine;
                item.UpdateAdapter();

                ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                {
                    Adapter = (HorizontalLine.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                    ChartDrawingUndoId = chartDrawing.UndoId,
                    Operation = operation,
                    Host = host
                });
            }
            else if (item is HorizontalParallel)
            {
                var chartDrawing = item as HorizontalParallel;
                item.UpdateAdapter();

                ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                {
                    Adapter = (HorizontalParallel.PersistencyAdapter)chartDrawing.Adapter.Clone(),
                    ChartDrawingUndoId = chartDrawing.UndoId,
                    Operation = operation,
                    Host = host
                });
            }
            else
            {
                item.UpdateAdapter();

                ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                {
                    Adapter = (ChartDrawing.PersistencyAdapter)(item is FibonacciVertical ? ((FibonacciVertical)item).Adapter.Clone() : item.Adapter.Clone()),
                    ChartDrawingUndoId = item.UndoId,
                    Operation = operation,
                    Host = host
                });
            }

            // Each call adds exactly one entry, so a single removal keeps the cap. When a 101st
            // entry is added, index 0 (the oldest) is dropped and the list returns to 100.
            if (ChartDrawingUndoList.Count > 100)
            {
                ChartDrawingUndoList.RemoveAt(0);
            }
        }

        /// <summary>
        /// Variant for Fibonacci drawings whose percent levels changed: the snapshot takes the
        /// current adapter state but overwrites its percent levels with the caller's earlier list.
        /// </summary>
        public void AddChartDrawingUndo(ChartDrawing chartDrawing, ChartDrawingOperationType chartDrawingOperationType, ChartPanel chartPanel, List<float> oldPercentList)
        {
            // The redo list is cleared before the type check. For a drawing that is not a
            // Fibonacci, the call clears redo history and records nothing.
            ChartDrawingRedoList.Clear();

            if (chartDrawing is Fibonacci)
            {
                var fibonacciChartDrawing = chartDrawing as Fibonacci;
                fibonacciChartDrawing.UpdateAdapter();
                // UpdateAdapter runs first, so every field of the clone except PercentList
                // reflects the drawing as it stands now.
                var fibonacciAdapter = (Fibonacci.PersistencyAdapter)fibonacciChartDrawing.Adapter.Clone();
                // The caller's list object itself is stored, so any later change the caller makes
                // to that list also changes this undo entry.
                fibonacciAdapter.PercentList = oldPercentList;

                ChartDrawingUndoList.Add(new ChartDrawingUndoRedo()
                {
                    Adapter = fibonacciAdapter,
                    ChartDrawingUndoId = fibonacciChartDrawing.UndoId,
                    Operation = chartDrawingOperationType,
                    Host = chartPanel
                });

                // The same 100-entry cap as the other overload, applied only when an entry was
                // actually added.
                if (ChartDrawingUndoList.Count > 100)
                {
                    ChartDrawingUndoList.RemoveAt(0);
                }
            }
        }

        #endregion C h a r t D r a w i n g

        #region I n s t r u m e n t u m

        /// <summary>
        /// instrumentum undo
        /// </summary>
        public void InstrumentumUndo(ChartGroup chartGroup)
        {
            // On an empty instrument undo list the call does nothing.
            if (InstrumentumUndoList.Count > 0)
            {
                // The last entry is read here and removed only after the chart group has been
                // restored from it.
                var undo = InstrumentumUndoList[InstrumentumUndoList.Count - 1];

				// The current adapter and active ticker are captured before the restore. Capturing
				// them afterwards would store the restored state, and a later redo would change
				// nothing. Unlike the drawing path, a redo entry is always pushed here.
				InstrumentumRedoList.Add(new InstrumentUndoRedo()
				{
					Adapter = (chartGroup.CreateAdapter()),
					Ticker = chartGroup.ActiveTicker
				});
               
				// The chart group applies the stored adapter and ticker from the popped entry.
				chartGroup.InstrumentumUndoRedo(undo.Adapter, undo.Ticker);

                // Undo removes one entry and redo gains one, so the two instrument lists together
                // never grow through undo and redo.
                InstrumentumUndoList.Remove(undo);
            }
        }

        /// <summary>
        /// instrumentum redo
        /// </summary>
        public void InstrumentumRedo(ChartGroup chartGroup)
        {
            // On an empty instrument redo list the call does nothing.
            if (InstrumentumRedoList.Count > 0)
            {
                // The last redo entry is read here and removed after the restore.
                var redo = InstrumentumRedoList[InstrumentumRedoList.Count - 1];

				// The state before the redo is pushed onto the undo list first, so a later undo
				// can return to it. The 10-entry cap is not rechecked here, because the two lists
				// together cannot grow through undo and redo.
				InstrumentumUndoList.Add(new InstrumentUndoRedo()
				{
					Adapter = (chartGroup.CreateAdapter()),
					Ticker = chartGroup.ActiveTicker
				});
                
				// The same ChartGroup method serves both undo and redo; only the source list
				// differs.
				chartGroup.InstrumentumUndoRedo(redo.Adapter, redo.Ticker);

                InstrumentumRedoList.Remove(redo);
            }
        }

        /// <summary>
        /// add instrumentum to undo list
        /// </summary>
        public void AddInstrumentumUndo(ChartGroup.PersistencyAdapter adapter, TickerItem ticker)
        {
			// A newly recorded instrument step makes the redo history unreachable, so the redo
			// list is emptied first.
			InstrumentumRedoList.Clear();

            // The adapter is stored as passed in, without UpdateAdapter or Clone, so the caller
            // supplies the state to return to.
            InstrumentumUndoList.Add(new InstrumentUndoRedo()
            {
                Adapter = (adapter),
                Ticker = ticker
            });

            // Only the 10 most recent instrument steps are kept. The 11th addition drops the entry
            // at index 0.
            if (InstrumentumUndoList.Count > 10)
            {
                InstrumentumUndoList.RemoveAt(0);
            }
        }
        #endregion

        /// <summary>
        /// A count of zero means the matching undo or redo call would do nothing. The counts are
        /// copied at the moment of this call and do not follow later changes.
        /// </summary>
        public UndoRedoEventArgs GetUndoRedoEventArgs()
        {
            return new UndoRedoEventArgs()
            {
                ChartDrawingUndoListCount = ChartDrawingUndoList.Count,
                ChartDrawingRedoListCount = ChartDrawingRedoList.Count,
                InstrumentumUndoListCount = InstrumentumUndoList.Count,
                InstrumentumRedoListCount = InstrumentumRedoList.Count
            };
        }

        /// <summary>
        /// Empties only the two drawing lists; the instrument lists are left as they are.
        /// </summary>
        internal void ClearChartDrawingUndoRedo()
        {
            ChartDrawingRedoList.Clear();
            ChartDrawingUndoList.Clear();
        }
    }

    /// <summary>
    /// Carries the four list sizes produced by GetUndoRedoEventArgs.
    /// </summary>
    public class UndoRedoEventArgs: System.EventArgs
    {
        /// <summary>
        /// Current drawing undo and redo depths: at most 100 undo entries, and never more than 100
        /// for the two together.
        /// </summary>
        public int ChartDrawingUndoListCount { get; set; }
        public int ChartDrawingRedoListCount { get; set; }

        /// <summary>
        /// Current instrument undo and redo depths: at most 10 undo entries, and never more than 10
        /// for the two together.
        /// </summary>
        public int InstrumentumUndoListCount { get; set; }
        public int InstrumentumRedoListCount { get; set; }
    }
}
