/*
 * Builds one WPF Cursor for each drawing tool, marker digit, arrow direction and mouse-interaction
 * state by wrapping byte arrays from GraphicsResources in a MemoryStream and passing each stream
 * to the Cursor constructor. Every cursor is created once, in the static constructor, and stored
 * in a public static field, so callers share the same Cursor instance instead of building new
 * ones. The static constructor runs once, before the first access to any of these fields, so the
 * first field a caller touches causes all of the cursors to be loaded at once.
 */
using System.IO;
using System.Windows.Input;
using Markers.View.Charting.Resources;

namespace Markers.View.Charting.Resources
{
    /// <summary>
    /// Holds no instance state; every member is static.
    /// </summary>
    internal class ChartCursors
    {
        /// <summary>
        /// Each field stays null until the static constructor runs and is then assigned exactly
        /// once by it. Declaration order does not matter, because each cursor is built on its own.
        /// </summary>
        public static Cursor BaseLine;
        public static Cursor Line;
        public static Cursor Channel;
        public static Cursor Fibonacci;
        public static Cursor FibonacciExtension;
        public static Cursor FibonacciTime;
        public static Cursor VerticalFibonacci;
        public static Cursor Rectangle;
        public static Cursor SemiEllipse;
        public static Cursor Ellipse;
        public static Cursor FibonacciArcs;
        public static Cursor FibonacciFan;
        public static Cursor HorizontalLine;
        public static Cursor VerticalLine;
        public static Cursor HorizontalParallel;
        public static Cursor VerticalParallel;
        public static Cursor APitchfork;
        public static Cursor Triangle;
        public static Cursor Text;
        public static Cursor Magnifier;
        public static Cursor ThreePointsArcs;
        public static Cursor GannSquare;
        public static Cursor GannFan;
        public static Cursor FastTrendLines;
        public static Cursor TrueTrendLine;
        public static Cursor GannCenter;
        public static Cursor Cycles;
        public static Cursor TargetPrice;
        public static Cursor HVEA;
        public static Cursor HVTA;
        public static Cursor AngleCorrection;
        public static Cursor HorizontalLines;
        public static Cursor AngleBisector;
        public static Cursor GannForecaster;
        public static Cursor GannTimer;
        public static Cursor Bull;
        public static Cursor Bear;
        /// <summary>
        /// Num0 through Num9 come from separate Num0Draw to Num9Draw resources, so the cursor for
        /// digit n is Num{n}.
        /// </summary>
        public static Cursor Num0;
        public static Cursor Num1;
        public static Cursor Num2;
        public static Cursor Num3;
        public static Cursor Num4;
        public static Cursor Num5;
        public static Cursor Num6;
        public static Cursor Num7;
        public static Cursor Num8;
        public static Cursor Num9;
        /// <summary>
        /// There are eight arrow fields, one for each compass direction. They are declared
        /// clockwise from left, but the static constructor assigns ArrowUp last. This has no
        /// effect, because no arrow cursor depends on another.
        /// </summary>
        public static Cursor ArrowLeft;
        public static Cursor ArrowLeftUp;
        public static Cursor ArrowUp;
        public static Cursor ArrowRightUp;
        public static Cursor ArrowRight;
        public static Cursor ArrowRightDown;
        public static Cursor ArrowDown;
        public static Cursor ArrowLeftDown;
        /// <summary>
        /// Resize, Entered, Grab and Copy are read from resources without the Draw suffix that the
        /// drawing-tool cursors use.
        /// </summary>
        public static Cursor Resize;
        public static Cursor Entered;
        public static Cursor Grab;
        public static Cursor Copy;

        /// <summary>
        /// If any resource array is missing or is not data the Cursor constructor can read, the
        /// exception escapes this constructor. The runtime then treats the type as failed, and
        /// every later access to any field throws TypeInitializationException, not just access to
        /// the broken cursor.
        /// </summary>
        static ChartCursors()
        {
            // Each Cursor reads from its own new MemoryStream over the resource bytes, so no
            // stream position is shared between cursors.
            Resize = new Cursor(new MemoryStream(GraphicsResources.Resize));
            Entered = new Cursor(new MemoryStream(GraphicsResources.Entered));
            Grab = new Cursor(new MemoryStream(GraphicsResources.Grab));
            // BaseLine is loaded from the LineDraw resource, while the field named Line is loaded
            // from ExtendedLineDraw. A change to either resource affects the other field name, not
            // the one it looks like.
            BaseLine = new Cursor(new MemoryStream(GraphicsResources.LineDraw));
            // Line is the extended-line tool cursor. It is distinct from BaseLine even though the
            // two field names suggest otherwise.
            Line = new Cursor(new MemoryStream(GraphicsResources.ExtendedLineDraw));
            Channel = new Cursor(new MemoryStream(GraphicsResources.ChannelDraw));
            Fibonacci = new Cursor(new MemoryStream(GraphicsResources.FiboDraw));
            FibonacciExtension = new Cursor(new MemoryStream(GraphicsResources.FiboExtDraw));
            VerticalFibonacci = new Cursor(new MemoryStream(GraphicsResources.VertFiboDraw));
            FibonacciTime = new Cursor(new MemoryStream(GraphicsResources.FiboTimeDraw));
            Rectangle = new Cursor(new MemoryStream(GraphicsResources.RectDraw));
            SemiEllipse = new Cursor(new MemoryStream(GraphicsResources.SemiEllipsisDraw));
            Ellipse = new Cursor(new MemoryStream(GraphicsResources.EllipsisDraw));
            FibonacciArcs = new Cursor(new MemoryStream(GraphicsResources.FiboArcsDraw));
            FibonacciFan = new Cursor(new MemoryStream(GraphicsResources.FiboFanDraw));
            HorizontalLine = new Cursor(new MemoryStream(GraphicsResources.HorizLineDraw));
            VerticalLine = new Cursor(new MemoryStream(GraphicsResources.VertLineDraw));
            HorizontalParallel = new Cursor(new MemoryStream(GraphicsResources.HorizParDraw));
            VerticalParallel = new Cursor(new MemoryStream(GraphicsResources.VertParDraw));
            APitchfork = new Cursor(new MemoryStream(GraphicsResources.APitchforkDraw));
            Triangle = new Cursor(new MemoryStream(GraphicsResources.TriangleDraw));
            Text = new Cursor(new MemoryStream(GraphicsResources.TextDraw));
            Magnifier = new Cursor(new MemoryStream(GraphicsResources.Magnifier));
            ThreePointsArcs = new Cursor(new MemoryStream(GraphicsResources.ThreePointsArcsDraw));
            GannSquare = new Cursor(new MemoryStream(GraphicsResources.GannSquareDraw));
            GannFan = new Cursor(new MemoryStream(GraphicsResources.GannFanDraw));
            FastTrendLines = new Cursor(new MemoryStream(GraphicsResources.FastTrendLinesDraw));
            TrueTrendLine = new Cursor(new MemoryStream(GraphicsResources.TrueTrendLineDraw));
            GannCenter = new Cursor(new MemoryStream(GraphicsResources.GannCenterDraw));
            Cycles = new Cursor(new MemoryStream(GraphicsResources.CyclesDraw));
            TargetPrice = new Cursor(new MemoryStream(GraphicsResources.TargetPriceDraw));
            // HVEA and HVTA each come from their own resource, HveaDraw and HvtaDraw, so they can
            // be replaced independently.
            HVEA = new Cursor(new MemoryStream(GraphicsResources.HveaDraw));
            HVTA = new Cursor(new MemoryStream(GraphicsResources.HvtaDraw));
            AngleCorrection = new Cursor(new MemoryStream(GraphicsResources.AngleCorrectionDraw));
            HorizontalLines = new Cursor(new MemoryStream(GraphicsResources.HorizontalLinesDraw));
            AngleBisector = new Cursor(new MemoryStream(GraphicsResources.AngleBisectorDraw));
            GannForecaster = new Cursor(new MemoryStream(GraphicsResources.GannForecasterDraw));
            GannTimer = new Cursor(new MemoryStream(GraphicsResources.GannTimerDraw));
            Bull = new Cursor(new MemoryStream(GraphicsResources.BullDraw));
            Bear = new Cursor(new MemoryStream(GraphicsResources.BearDraw));
            Num0 = new Cursor(new MemoryStream(GraphicsResources.Num0Draw));
            Num1 = new Cursor(new MemoryStream(GraphicsResources.Num1Draw));
            Num2 = new Cursor(new MemoryStream(GraphicsResources.Num2Draw));
            Num3 = new Cursor(new MemoryStream(GraphicsResources.Num3Draw));
            Num4 = new Cursor(new MemoryStream(GraphicsResources.Num4Draw));
            Num5 = new Cursor(new MemoryStream(GraphicsResources.Num5Draw));
            Num6 = new Cursor(new MemoryStream(GraphicsResources.Num6Draw));
            Num7 = new Cursor(new MemoryStream(GraphicsResources.Num7Draw));
            Num8 = new Cursor(new MemoryStream(GraphicsResources.Num8Draw));
            Num9 = new Cursor(new MemoryStream(GraphicsResources.Num9Draw));
            ArrowLeft = new Cursor(new MemoryStream(GraphicsResources.ArrowLeftDraw));
            ArrowLeftUp = new Cursor(new MemoryStream(GraphicsResources.ArrowLeftUpDraw));
            ArrowRightUp = new Cursor(new MemoryStream(GraphicsResources.ArrowRightUpDraw));
            ArrowRight = new Cursor(new MemoryStream(GraphicsResources.ArrowRightDraw));
            ArrowRightDown = new Cursor(new MemoryStream(GraphicsResources.ArrowRightDownDraw));
            ArrowDown = new Cursor(new MemoryStream(GraphicsResources.ArrowDownDraw));
            ArrowLeftDown = new Cursor(new MemoryStream(GraphicsResources.ArrowLeftDownDraw));
            // ArrowUp is assigned after the other arrows. Reordering these lines is harmless,
            // because all assignments finish before the static constructor returns and before any
            // caller can read a field.
            ArrowUp = new Cursor(new MemoryStream(GraphicsResources.ArrowUpDraw));
            // Copy is assigned last. Like every other field, it is available as soon as any field
            // of this class is first read.
            Copy = new Cursor(new MemoryStream(GraphicsResources.Copy));
        }
    }
}
