using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Base of the one-point markers (arrows, numbers, bull and bear). ChartDrawing finishes a
    /// symbol with the click that places it and reports it as created.
    /// </summary>
    public abstract class Symbol : ChartDrawing
    {
        protected Symbol(ChartPanel host, AnchorPoint startPoint)
            : base(host, startPoint, null)
        {
        }

        /// <summary>
        /// Until it is placed the symbol follows the pointer; afterwards the held grip moves it.
        /// The change is reported once per resize.
        /// </summary>
        public override void Resize(AnchorPoint ap)
        {
            if (this.CurrentStatus == DrawingStatus.Setup)
            {
                this.points[0] = ap;
                return;
            }

            if (this.gripHolderIndex.HasValue && this.points.Count > this.gripHolderIndex.Value)
            {
                if (!this.resizeStart && (this.CurrentStatus == DrawingStatus.Resizing))
                {
                    this.Host.ChartElementChanged(this, ChartDrawingOperationType.Change);
                    this.resizeStart = true;
                }

                this.points[this.gripHolderIndex.Value] = ap;
            }
        }
    }
}
