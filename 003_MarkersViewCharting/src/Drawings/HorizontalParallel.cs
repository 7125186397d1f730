/*
 * Draws two horizontal segments from the anchor points inherited from RectangleM and can label
 * each one with its price. GetPointLists sorts the screen points into the row shared with the
 * first point and a second group holding everything else. Each mode draws lines only when both
 * groups hold exactly two points. The Alignment dependency property starts from saved defaults and
 * triggers a full redraw when it changes. It is saved and restored along with width, color and
 * points through the nested PersistencyAdapter.
 */
namespace Markers.View.Charting.Drawings
{
	using Markers.Persistency;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using View.Charting.Extensions;
	using View.Charting.Panels;
	using View.Charting.Resources;
	using View.Charting.UserControls;
	
	public class HorizontalParallel : RectangleM
	{
        /// <summary>
        /// Defaults to Right; the None value suppresses the price labels entirely.
        /// </summary>
        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register(
            "Alignment", typeof(DrawElementTextHorizontalAlignment), typeof(HorizontalParallel), new UIPropertyMetadata(DrawElementTextHorizontalAlignment.Right, OnAlignmentPropertyChanged));
        /// <summary>
        /// Marked for serialization, so the adapter's stored alignment and points are saved with
        /// the drawing.
        /// </summary>
        [SerializationTarget]
        public PersistencyAdapter Adapter { get; set; }
        public DrawElementTextHorizontalAlignment Alignment
        {
            get { return (DrawElementTextHorizontalAlignment)this.GetValue(AlignmentProperty); }
            set { this.SetValue(AlignmentProperty, value); }
        }
        private static void OnAlignmentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((HorizontalParallel)source).OnAlignmentChanged((DrawElementTextHorizontalAlignment)e.NewValue);
        }
        private void OnAlignmentChanged(DrawElementTextHorizontalAlignment alignment)
        {
            this.Host.DrawAll(UpdateReason.PlotAreaInvalidated);
        }
        public HorizontalParallel(ChartPanel host, AnchorPoint startPoint)
          : base(host, startPoint)
        {
            this.Adapter = new PersistencyAdapter();
            this.DefaultCursor = ChartCursors.HorizontalParallel;
            // A saved default for this drawing type replaces the Right alignment that comes from
            // the property metadata.
            var drawingDefaultSettings = DefaultSettings.Instance.ChartDrawingsDefaultSettings.FirstOrDefault(c => c.Type == this.ToDrawingType());
            if (drawingDefaultSettings != null)
            {
                this.Alignment = drawingDefaultSettings.Alignment;
            }

        }
        public override void Draw(Graphics g, UpdateReason reason = UpdateReason.PlotAreaInvalidated)
        {
            this.ReleaseResources();

            // The four callback points are not used; the lines come from GetPointLists instead.
            DrawBase((point, point2, point3, point4) =>
            {
                List<PointF> pList1, pList2;
                this.GetPointLists(out pList1, out pList2);

                // Both rows need exactly two points, for example four anchors of which two share
                // the first point's screen Y. With any other split only the grips are drawn.
                if (pList1.Count == 2 && pList2.Count == 2)
                {
                    g.DrawLine(this.Pen, pList1[0], pList1[1]);
                    // DrawValue expects the left point first, so each pair is ordered by X before
                    // its label is placed.
                    if (pList1[0].X <= pList1[1].X)
                    {
                        this.DrawValue(g, pList1[0], pList1[1]);
                    }
                    else
                    {
                        this.DrawValue(g, pList1[1], pList1[0]);
                    }

                    g.DrawLine(this.Pen, pList2[0], pList2[1]);
                    if (pList2[0].X <= pList2[1].X)
                    {
                        this.DrawValue(g, pList2[0], pList2[1]);
                    }
                    else
                    {
                        this.DrawValue(g, pList2[1], pList2[0]);
                    }
                }

                this.DrawGripElement(g);
            });
        }
        private void DrawValue(Graphics g, PointF left, PointF right)
        {
            if (this.Alignment == DrawElementTextHorizontalAlignment.None)
            {
                return;
            }

            // The label shows the chart value converted back from the left point's screen
            // position. It is formatted as currency when the secondary axis reports a currency
            // ticker.
            bool isTickerCurrency = this.Host.SecondaryAxis.GetIsTickerCurrency();
            string tVal = this.Host.Adjust(left).Y.PricingFormat(isTickerCurrency);
            Font font = new System.Drawing.Font("Verdana", 11.0f, GraphicsUnit.Pixel);
            SizeF size = g.MeasureString(tVal, font);
            float labelWidth = size.Width;

			//right aligned
			float hRight = right.X - labelWidth - 5;
            // The text sits 2 pixels above the line for every alignment. Right alignment ends it 5
            // pixels short of the right end, and Left starts it 5 pixels in.
            float vTop = left.Y - size.Height - 2;
            PointF point = new PointF();
            switch (this.Alignment)
            {
                case DrawElementTextHorizontalAlignment.Left:
                    point = new PointF(left.X + 5, vTop);
                    break;
                case DrawElementTextHorizontalAlignment.Center:
                    {
                        // Centers the measured label on the segment. For example, ends at 100 and
                        // 300 with a 40-pixel label give 100 + (100 − 20) = 180.
                        float hCenter = left.X + (((right.X - left.X) / 2) - (labelWidth / 2));
                        point = new PointF(hCenter, vTop);

                        break;
                    }
                case DrawElementTextHorizontalAlignment.Right:
                    {
                        //right aligned
                        point = new PointF(hRight, vTop);
                        break;
                    }
            }
            g.DrawString(tVal, font, this.Pen.Brush, point);
        }
        public override void DrawHitTest(Graphics g)
        {
            this.DrawBase((point, point2, point3, point4) =>
            {
                List<PointF> pList1, pList2;
                this.GetPointLists(out pList1, out pList2);

                // Lines are hit tested only when IsHitTested is set, while grip hit testing runs
                // whenever the callback does.
                if (pList1.Count == 2 && pList2.Count == 2 && this.IsHitTested)
                {
                    g.DrawLine(this.HitTestPen, pList1[0], pList1[1]);
                    g.DrawLine(this.HitTestPen, pList2[0], pList2[1]);
                }

                this.DrawGripElementHitTest(g);
            });
        }
        public override void DrawGroupSelection(Graphics g)
        {
            this.DrawBase((point, point2, point3, point4) =>
            {
                List<PointF> pList1, pList2;
                this.GetPointLists(out pList1, out pList2);

                if (pList1.Count == 2 && pList2.Count == 2)
                {
                    g.DrawLine(this.GroupSelectionPen, pList1[0], pList1[1]);
                    g.DrawLine(this.GroupSelectionPen, pList2[0], pList2[1]);
                }

                this.DrawGripElementGroupSelection(g);
            });
        }

        /// <summary>
        /// Converts every anchor to screen coordinates and expects at least one point. The first
        /// point always goes into pList1, and each later point joins it only on an exact Y match;
        /// every other point goes to pList2. Points in pList2 need not share a Y with each other.
        /// </summary>
        private void GetPointLists(out List<PointF> pList1, out List<PointF> pList2)
        {
            pList1 = new List<PointF>();
            pList2 = new List<PointF>();

            PointF[] sp = new PointF[this.points.Count];
            sp[0] = this.Host.Adjust(this.points[0]);
            pList1.Add(sp[0]);
            for (int i = 1; i < this.points.Count; ++i)
            {
                sp[i] = this.Host.Adjust(this.points[i]);
                if (sp[0].Y == sp[i].Y)
                {
                    pList1.Add(sp[i]);
                }
                else
                {
                    pList2.Add(sp[i]);
                }
            }
        }

        protected override void AddDrawElement()
        {
            // Repeats the split done by GetPointLists and adds the two rows to the hit-area path
            // as separate closed figures.
            this.DrawBase((point, point2, point3, point4) =>
            {
                List<PointF> pList1 = new List<PointF>();
                List<PointF> pList2 = new List<PointF>();

                PointF[] sp = new PointF[this.points.Count];
                sp[0] = this.Host.Adjust(this.points[0]);
                pList1.Add(sp[0]);
                for (int i = 1; i < this.points.Count; ++i)
                {
                    sp[i] = this.Host.Adjust(this.points[i]);
                    if (sp[0].Y == sp[i].Y)
                    {
                        pList1.Add(sp[i]);
                    }
                    else
                    {
                        pList2.Add(sp[i]);
                    }
                }

                if (pList1.Count == 2 && pList2.Count == 2)
                {
                    this.AreaPath.AddLine(pList1[0], pList1[1]);
                    this.AreaPath.CloseFigure();
                    this.AreaPath.AddLine(pList2[0], pList2[1]);
                    this.AreaPath.CloseFigure();
                }

                this.AddGripElement();
            });
        }
        public override void UpdateAdapter()
        {
            // Records the current type, color, width, points and alignment, so the adapter matches
            // the drawing at the moment it is saved.
            this.Adapter.Type = this.ToDrawingType();
            this.Adapter.ColorString = this.Color.Color.ToSerializableString();
            this.Adapter.BaseLineWidth = this.BaseLineWidth;

            this.Adapter.Points = new List<AnchorPoint>();
            this.Adapter.Points.Clear();
            this.points.ForEach(p =>
            {
                this.Adapter.Points.Add(p);
            });

            this.Adapter.Alignment = this.Alignment;
        }
        public override void RestoreFromAdapter()
        {
            // Replaces the whole point list with the saved points and puts the drawing back into
            // the Default status.
            this.Color = new SolidColorBrush(this.Adapter.ColorString.ToColor());
            this.BaseLineWidth = this.Adapter.BaseLineWidth;
            this.points.Clear();
            this.points.AddRange(this.Adapter.Points);

            this.Alignment = this.Adapter.Alignment;

            this.CurrentStatus = DrawingStatus.Default;
        }
        /// <summary>
        /// The XML type name keeps this adapter apart from the base ChartDrawing.PersistencyAdapter
        /// in serialized output.
        /// </summary>
        [System.Xml.Serialization.XmlType(TypeName = "HorizontalParallelPersistencyAdapter")]
        public class PersistencyAdapter : ChartDrawing.PersistencyAdapter
        {
            [SerializationTarget]
            public DrawElementTextHorizontalAlignment Alignment { get; set; }

            /// <summary>
            /// Builds a new adapter with a fresh AnchorPoint for each point, copying only X and Y.
            /// The clone's list can then change without affecting this one, and a null Points list
            /// becomes an empty list.
            /// </summary>
            public object Clone()
            {
                PersistencyAdapter persistencyAdapter = new PersistencyAdapter
                {
                    BaseLineWidth = this.BaseLineWidth,
                    ColorString = this.ColorString,
                    State = this.State,
                    Type = this.Type,
                };

                persistencyAdapter.Points = new List<AnchorPoint>();
                if (this.Points != null)
                {
                    this.Points.ForEach(p => persistencyAdapter.Points.Add(new AnchorPoint { X = p.X, Y = p.Y }));
                }

                persistencyAdapter.Alignment = this.Alignment;

                return persistencyAdapter;
            }
        }
	}
}
