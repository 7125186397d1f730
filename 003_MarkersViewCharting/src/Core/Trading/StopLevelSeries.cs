/*
 * Draws stop-level lines on a chart panel and keeps their style settings for saving. Each line is
 * a StopLevelLine holding dated, possibly empty values and a Guid. Callers open a line with
 * AddLine, may tag it with SetGuid, and then append points either to the newest line or to the
 * line matching a trade summary item. Draw maps each valued point to screen coordinates through
 * the host panel and connects the points of each line. Colour, width and visibility notify
 * listeners, ask the host to redraw, and are copied to and from a nested persistency adapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Markers.Persistency;
using Markers.View.Charting.Extensions;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Core.Trading
{
    public class StopLevelSeries : INotifyPropertyChanged
    {

        #region host

        public ComplexChartPanel Host { get; set; }

        #endregion


        #region data

        private readonly List<StopLevelLine> stopLevelLines = new List<StopLevelLine>();
        #endregion


        #region UI

        private Color drawingColor;

        private System.Windows.Media.SolidColorBrush color;
        /// <summary>
        /// Setting a different brush also caches its colour as a System.Drawing colour for Draw,
        /// then redraws the host. Host must therefore be assigned before this setter runs.
        /// </summary>
        public System.Windows.Media.SolidColorBrush Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    drawingColor = value.Color.ToDrawingColor();
                    OnPropertyChanged("Color");
                    Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        private float width;
        public float Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    OnPropertyChanged("Width");
                    Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
                }
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible != value)
                {
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                    Host.DrawDefaultLayer(UpdateReason.PlotAreaInvalidated);
                }
            }
        }
        #endregion


        #region persistency

        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }

        [System.Xml.Serialization.XmlType(TypeName = "StopLevelSeries")]
        public class PersistencyAdapter : Markers.Persistency.PersistencyAdapter
        {
            [SerializationTarget]
            public string Color { get; set; }

            [SerializationTarget]
            public float Width { get; set; }

            [SerializationTarget]
            public bool IsVisible { get; set; }

            /// <summary>
            /// Copies the three style values into a new adapter; source must not be null.
            /// </summary>
            public static PersistencyAdapter Copy(PersistencyAdapter source)
            {
                PersistencyAdapter result = new PersistencyAdapter();
                result.Color = source.Color;
                result.Width = source.Width;
                result.IsVisible = source.IsVisible;

                return result;
            }
        }
        #endregion


        #region constructor

        /// <summary>
        /// Host is assigned first because the Color, Width and IsVisible setters below call Host to
        /// redraw.
        /// </summary>
        public StopLevelSeries(ComplexChartPanel host)
        {
            Host = host;
            Color = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGray);
            Width = 2;
            IsVisible = true;
            Adapter = new PersistencyAdapter();
        }
        #endregion

        public void AddLine()
        {
            stopLevelLines.Add(new StopLevelLine());
        }

        /// <summary>
        /// Appends to the most recently added line; if no line exists yet, the value is dropped.
        /// </summary>
        public void AddValue(DateTime dateTime, decimal? data)
        {
            if (stopLevelLines.Count == 0)
            {
                return;
            }

            stopLevelLines.Last().Datas.Add(new StopLevelSeriesData(dateTime, data));
        }

        /// <summary>
        /// Appends to the first line whose Guid equals the trade item's Guid. If no line matches,
        /// the value is dropped.
        /// </summary>
        public void AddValue(DateTime dateTime, decimal? data, TradeSummaryItem tsi)
        {
            if (stopLevelLines.Count == 0)
            {
                return;
            }

            foreach (StopLevelLine sll in stopLevelLines)
            {
                if (sll.Guid == tsi.Guid)
                {
                    sll.Datas.Add(new StopLevelSeriesData(dateTime, data));
                    break;
                }
            }
        }

        public void LinesClear()
        {
            stopLevelLines.Clear();
        }

        /// <summary>
        /// Tags the newest line. AddLine must have run first, because Last throws on an empty list.
        /// </summary>
        public void SetGuid(Guid guid)
        {
            stopLevelLines.Last().Guid = guid;
        }

        public void DeleteStopLevelLineByGiud(Guid guid)
        {
            // ToList takes a snapshot so that removing items does not break the enumeration; every
            // line carrying the guid is removed.
            foreach (StopLevelLine s in stopLevelLines.Where(s => s.Guid == guid).ToList())
            {
                stopLevelLines.Remove(s);
            }
        }

        public void Draw(Graphics g)
        {
            if (!IsVisible)
            {
                return;
            }

            // Points are gathered per line so that separate lines are never joined to each other.
            List<List<PointF>> all = new List<List<PointF>>();
            foreach (StopLevelLine stopLevelLine in stopLevelLines)
            {
                List<PointF> pointFs = new List<PointF>();
                all.Add(pointFs);
                foreach (StopLevelSeriesData s in stopLevelLine.Datas)
                {
                    // Null values are skipped, so the points on either side of a gap are connected
                    // directly.
                    if (s.Value.HasValue)
                    {
                        pointFs.Add(Host.GetScreenPoint(s.DateTime, (float)s.Value.Value));
                    }

                }
            }

            foreach (List<PointF> pointFs in all)
            {
                // DrawLines needs at least two points, so a line with a single valued point draws
                // nothing.
                if (pointFs.Count > 1)
                {
                    g.DrawLines(new Pen(drawingColor, Width), pointFs.ToArray());
                }
            }

        }


        #region persistency

        /// <summary>
        /// Copies the current style into Adapter, so it must be called before the adapter is saved.
        /// </summary>
        public void UpdateAdapter()
        {
            Adapter.Color = Color.Color.ToSerializableString();
            Adapter.Width = Width;
            Adapter.IsVisible = IsVisible;
        }

        public void RestoreFromAdapter()
        {
            // A missing colour leaves the current brush in place. Width and visibility are always
            // restored, and each setter redraws only if its value changed.
            if (Adapter.Color != null)
            {
                Color = new System.Windows.Media.SolidColorBrush(Adapter.Color.ToColor());
            }
            Width = Adapter.Width;
            IsVisible = Adapter.IsVisible;
        }
        #endregion


        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }

    public class StopLevelSeriesData
    {
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Null means there is no stop level at this time; Draw skips such entries.
        /// </summary>
        public decimal? Value;

        public StopLevelSeriesData(DateTime dateTime, decimal? data)
        {
            DateTime = dateTime;
            Value = data;
        }

    }

    public class StopLevelLine
    {
        public Guid Guid { get; set; }
        public List<StopLevelSeriesData> Datas { get; set; }

        public StopLevelLine()
        {
            Datas = new List<StopLevelSeriesData>();
        }
    }
}
