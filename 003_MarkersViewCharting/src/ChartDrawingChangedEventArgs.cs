using System;
using System.Collections.Generic;
using Markers.View.Charting.Drawings;

namespace Markers.View.Charting
{
    /// <summary>
    /// Raised by a chart panel when one of its drawings is created or changed. For a percent list
    /// change OldPercentList holds the list before the change, so the undo can put it back.
    /// </summary>
    public class ChartDrawingChangedEventArgs : EventArgs
    {
        public ChartDrawingChangedEventArgs(ChartDrawing chartDrawing, ChartDrawingOperationType operation, List<float> oldPercentList = null)
        {
            ChartDrawing = chartDrawing;
            Operation = operation;
            OldPercentList = oldPercentList;
        }

        public ChartDrawing ChartDrawing { get; private set; }

        public ChartDrawingOperationType Operation { get; private set; }

        public List<float> OldPercentList { get; private set; }
    }
}
