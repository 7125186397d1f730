/*
 * Translates between chart drawing objects and DrawingType values in both directions.
 * ToDrawingType checks the runtime class of a drawing with a type-pattern switch, and
 * ToChartDrawing builds a new drawing for a type from the panel and a start anchor. The number and
 * arrow groups are not listed member by member: both methods treat them as an offset from the
 * first member of their range. Those DrawingType members must therefore stay consecutive and in
 * the same order as the digits and ArrowType. The SingleClickDrawing and RectangleM constructors
 * call ToDrawingType to look up their default settings, so a class missing from the switch gets
 * Unknown and no defaults.
 */
using Markers.Base;
using Markers.View.Charting.Panels;

namespace Markers.View.Charting.Drawings
{
    /// <summary>
    /// Maps chart drawings to their DrawingType and back. The type is what the drawing adapters
    /// save, so ToChartDrawing(ToDrawingType()) rebuilds the same kind of drawing.
    /// </summary>
    public static class DrawingTypeExtensions
    {
        /// <summary>
        /// The first matching case wins, and C# rejects a case that an earlier case already covers,
        /// so a new subclass has to go above its base class.
        /// </summary>
        public static DrawingType ToDrawingType(this ChartDrawing drawing)
        {
            // Derived classes are tested before their bases (GannCenter and FibonacciExtension
            // before Fibonacci, the BaseLine and RectangleM families before those two).
            switch (drawing)
            {
                case GannCenter _: return DrawingType.GannCenter;
                case FibonacciExtension _: return DrawingType.FibonacciExtension;
                case Fibonacci _: return DrawingType.Fibonacci;
                case Line _: return DrawingType.Line;
                case Channel _: return DrawingType.Channel;
                case FibonacciFan _: return DrawingType.FibonacciFan;
                case FibonacciArcs _: return DrawingType.FibonacciArcs;
                case APitchFork _: return DrawingType.APitchfork;
                case GannForecaster _: return DrawingType.GannForecaster;
                case Cycles _: return DrawingType.Cycles;
                // Any TrendLineType other than Fast maps to TrueTrendline, matching the two
                // Trendline cases in ToChartDrawing.
                case Trendline t: return t.trendLineType == TrendLineType.Fast ? DrawingType.FastTrendlines : DrawingType.TrueTrendline;
                case TargetPrice _: return DrawingType.TargetPrice;
                case HVEA _: return DrawingType.HVEA;
                case HVTA _: return DrawingType.HVTA;
                case BaseLine _: return DrawingType.BaseLine;
                case Ellipse _: return DrawingType.Ellipse;
                case SemiEllipse _: return DrawingType.SemiEllipse;
                case FibonacciVertical _: return DrawingType.FibonacciVertical;
                case GannFan _: return DrawingType.GannFan;
                case GannSquare _: return DrawingType.GannSquare;
                case HorizontalParallel _: return DrawingType.HorizontalParallel;
                case VerticalParallel _: return DrawingType.VerticalParallel;
                case RectangleM _: return DrawingType.RectangleM;
                case VerticalLine _: return DrawingType.VerticalLine;
                case HorizontalLine _: return DrawingType.HorizontalLine;
                case HorizontalLines _: return DrawingType.HorizontalLines;
                case FibonacciTimes _: return DrawingType.FibonacciTimes;
                case GannTimer _: return DrawingType.GannTimer;
                case Text _: return DrawingType.Text;
                case Triangle _: return DrawingType.Triangle;
                // Example: ArrowType.Up is member 2, so an up arrow yields ArrowLeft + 2, the
                // third arrow member.
                case ArrowSymbol a: return DrawingType.ArrowLeft + (int)a.ArrowType;
                // A symbol showing 7 yields Num0 + 7, which is Num7.
                case NumericSymbol n: return DrawingType.Num0 + n.NumericValue;
                // Bull and bear symbols keep the DrawingType they were created with, so it is
                // returned unchanged.
                case BullSymbol b: return b.BullType;
                // Any drawing class not listed above maps to Unknown, and ToChartDrawing turns
                // Unknown back into null.
                default: return DrawingType.Unknown;
            }
        }

        /// <summary>
        /// Creates the drawing of the given type at the start point. Without a start point (when a
        /// drawing is rebuilt from its adapter) an empty point stands in until RestoreFromAdapter
        /// replaces the points. Returns null for types that are no drawing (Cursor, Unknown, the
        /// menu groups).
        /// </summary>
        public static ChartDrawing ToChartDrawing(this DrawingType type, ChartPanel host, AnchorPoint startPoint = null)
        {
            // The same placeholder instance goes to the constructor; RectangleM, for example,
            // copies its X and Y into three new corners rather than sharing the instance.
            var p = startPoint ?? new AnchorPoint();
            switch (type)
            {
                case DrawingType.Line: return new Line(host, p);
                case DrawingType.VerticalLine: return new VerticalLine(host, p);
                case DrawingType.HorizontalLine: return new HorizontalLine(host, p);
                case DrawingType.HorizontalLines: return new HorizontalLines(host, p);
                case DrawingType.HorizontalParallel: return new HorizontalParallel(host, p);
                case DrawingType.VerticalParallel: return new VerticalParallel(host, p);
                case DrawingType.Fibonacci: return new Fibonacci(host, p);
                case DrawingType.FibonacciVertical: return new FibonacciVertical(host, p);
                case DrawingType.BaseLine: return new BaseLine(host, p);
                case DrawingType.Channel: return new Channel(host, p);
                case DrawingType.FibonacciFan: return new FibonacciFan(host, p);
                case DrawingType.FibonacciArcs: return new FibonacciArcs(host, p);
                case DrawingType.FibonacciTimes: return new FibonacciTimes(host, p);
                case DrawingType.FibonacciExtension: return new FibonacciExtension(host, p);
                case DrawingType.APitchfork: return new APitchFork(host, p);
                case DrawingType.RectangleM: return new RectangleM(host, p);
                case DrawingType.Ellipse: return new Ellipse(host, p);
                case DrawingType.SemiEllipse: return new SemiEllipse(host, p);
                case DrawingType.Text: return new Text(host, p);
                case DrawingType.Triangle: return new Triangle(host, p);
                case DrawingType.GannSquare: return new GannSquare(host, p);
                case DrawingType.GannFan: return new GannFan(host, p);
                case DrawingType.GannForecaster: return new GannForecaster(host, p);
                case DrawingType.GannTimer: return new GannTimer(host, p);
                case DrawingType.GannCenter: return new GannCenter(host, p);
                case DrawingType.Cycles: return new Cycles(host, p);
                case DrawingType.TrueTrendline: return new Trendline(host, p, TrendLineType.True);
                case DrawingType.FastTrendlines: return new Trendline(host, p, TrendLineType.Fast);
                case DrawingType.TargetPrice: return new TargetPrice(host, p);
                case DrawingType.HVEA: return new HVEA(host, p);
                case DrawingType.HVTA: return new HVTA(host, p);
                // Both markers share one class, and the type argument decides the icon and the
                // cursor.
                case DrawingType.Bull:
                case DrawingType.Bear:
                    return new BullSymbol(host, p, type);
            }

            // The number and arrow symbols follow the order of their members: Num0 to Num9, and
            // ArrowLeft to ArrowLeftDown in the order of ArrowType.
            if (type >= DrawingType.Num0 && type <= DrawingType.Num9)
            {
                // Subtracting two enum values gives the underlying int, so Num4 - Num0 = 4, the
                // digit shown.
                return new NumericSymbol(host, p, type - DrawingType.Num0);
            }

            if (type >= DrawingType.ArrowLeft && type <= DrawingType.ArrowLeftDown)
            {
                // Example: ArrowRightDown is five members after ArrowLeft, so it becomes ArrowType
                // 5, RightDown.
                return new ArrowSymbol(host, p, (ArrowType)(type - DrawingType.ArrowLeft));
            }

            // Reached for types that have no case and fall outside both ranges, so callers must
            // check for null.
            return null;
        }
    }
}
