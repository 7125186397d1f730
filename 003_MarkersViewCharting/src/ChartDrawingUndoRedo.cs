/*
 * Plain data holder for one drawing undo/redo entry. It stores the drawing's persistency adapter,
 * a Guid that identifies the entry, the operation type and the chart panel that hosts it. It has
 * no behaviour, and every property can be set freely.
 */
using System;
using Markers.View.Charting.Panels;
using Markers.View.Charting.Drawings;

namespace Markers.View.Charting
{
    public class ChartDrawingUndoRedo
    {
        //
        // Properties
        //
        public ChartDrawing.PersistencyAdapter Adapter
        {
            get;
            set;
        }

        public Guid ChartDrawingUndoId
        {
            get;
            set;
        }

        public ChartDrawingOperationType Operation
        {
            get;
            set;
        }

        public ChartPanel Host
        {
            get;
            set;
        }
    }
}
