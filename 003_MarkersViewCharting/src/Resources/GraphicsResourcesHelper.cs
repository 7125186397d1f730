/*
 * Exposes a fixed set of named Icon values as static read-only properties, each getter passing
 * straight through to a GraphicsResources property with no caching, checks or conversion in this
 * class. Callers reach the images through these names, so the mapping written here decides which
 * image each name yields. Every property returns the resource of its own name except Line and
 * BaseLine, whose mapping is crossed.
 */
using System.Drawing;

namespace Markers.View.Charting.Resources
{
    /// <summary>
    /// Holds no state of its own; each value comes from GraphicsResources at the moment the getter
    /// runs, so what repeated reads return depends on that class.
    /// </summary>
    public static class GraphicsResourcesHelper
    {
        /// <summary>
        /// The Gann, trend-line and Fibonacci entries map one-to-one to resources of the same name,
        /// so renaming a resource means changing the matching getter here for the code to compile.
        /// </summary>
        public static Icon GannSquare
        {
            get { return GraphicsResources.GannSquare; }
        }

        public static Icon GannFan
        {
            get { return GraphicsResources.GannFan; }
        }

        public static Icon GannCenter
        {
            get { return GraphicsResources.GannCenter; }
        }

        public static Icon FastTrendLines
        {
            get { return GraphicsResources.FastTrendLines; }
        }

        public static Icon TrueTrendLine
        {
            get { return GraphicsResources.TrueTrendLine; }
        }

        public static Icon GannForecaster
        {
            get { return GraphicsResources.GannForecaster; }
        }

        public static Icon GannTimer
        {
            get { return GraphicsResources.GannTimer; }
        }

        public static Icon Fibo
        {
            get { return GraphicsResources.Fibo; }
        }

        public static Icon VertFibo
        {
            get { return GraphicsResources.VertFibo; }
        }

        public static Icon FiboFan
        {
            get { return GraphicsResources.FiboFan; }
        }

        public static Icon FiboArcs
        {
            get { return GraphicsResources.FiboArcs; }
        }

        public static Icon FiboExt
        {
            get { return GraphicsResources.FiboExt; }
        }

        public static Icon FiboTime
        {
            get { return GraphicsResources.FiboTime; }
        }

        /// <summary>
        /// Line yields the ExtendedLine resource, not the Line resource; pointing it at Line would
        /// change the image every caller of Line shows.
        /// </summary>
        public static Icon Line
        {
            get { return GraphicsResources.ExtendedLine; }
        }

        /// <summary>
        /// BaseLine yields the Line resource, so the plain line image is reached through this name
        /// and the extended one through Line above.
        /// </summary>
        public static Icon BaseLine
        {
            get { return GraphicsResources.Line; }
        }

        /// <summary>
        /// From Channel through TargetPrice each getter again returns the same-named resource
        /// unchanged.
        /// </summary>
        public static Icon Channel
        {
            get { return GraphicsResources.Channel; }
        }

        public static Icon HorizLine
        {
            get { return GraphicsResources.HorizLine; }
        }

        public static Icon VertLine
        {
            get { return GraphicsResources.VertLine; }
        }

        public static Icon HorizPar
        {
            get { return GraphicsResources.HorizPar; }
        }

        public static Icon VertPar
        {
            get { return GraphicsResources.VertPar; }
        }

        public static Icon Rect
        {
            get { return GraphicsResources.Rect; }
        }

        public static Icon Triangle
        {
            get { return GraphicsResources.Triangle; }
        }

        public static Icon Ellipsis
        {
            get { return GraphicsResources.Ellipsis; }
        }

        public static Icon SemiEllipsis
        {
            get { return GraphicsResources.SemiEllipsis; }
        }

        public static Icon APitchfork
        {
            get { return GraphicsResources.APitchfork; }
        }

        public static Icon Cycles
        {
            get { return GraphicsResources.Cycles; }
        }

        public static Icon TargetPrice
        {
            get { return GraphicsResources.TargetPrice; }
        }

        public static Icon Hvea
        {
            get { return GraphicsResources.Hvea; }
        }

        public static Icon Hvta
        {
            get { return GraphicsResources.Hvta; }
        }

        public static Icon HorizontalLines
        {
            get { return GraphicsResources.HorizontalLines; }
        }

        /// <summary>
        /// Text returns an Icon, not a string: the image resource named Text.
        /// </summary>
        public static Icon Text
        {
            get { return GraphicsResources.Text; }
        }

        /// <summary>
        /// Num0 to Num9 are ten digit icons in order, so digit d maps to NumD; no indexer is
        /// offered, so choosing one from a number needs a switch or lookup outside this class.
        /// </summary>
        public static Icon Num0
        {
            get { return GraphicsResources.Num0; }
        }

        public static Icon Num1
        {
            get { return GraphicsResources.Num1; }
        }

        public static Icon Num2
        {
            get { return GraphicsResources.Num2; }
        }

        public static Icon Num3
        {
            get { return GraphicsResources.Num3; }
        }

        public static Icon Num4
        {
            get { return GraphicsResources.Num4; }
        }

        public static Icon Num5
        {
            get { return GraphicsResources.Num5; }
        }

        public static Icon Num6
        {
            get { return GraphicsResources.Num6; }
        }

        public static Icon Num7
        {
            get { return GraphicsResources.Num7; }
        }

        public static Icon Num8
        {
            get { return GraphicsResources.Num8; }
        }

        public static Icon Num9
        {
            get { return GraphicsResources.Num9; }
        }

        public static Icon ArrowLeft
        {
            get { return GraphicsResources.ArrowLeft; }
        }

        public static Icon ArrowRight
        {
            get { return GraphicsResources.ArrowRight; }
        }

        public static Icon ArrowUp
        {
            get { return GraphicsResources.ArrowUp; }
        }

        public static Icon ArrowDown
        {
            get { return GraphicsResources.ArrowDown; }
        }

        /// <summary>
        /// The diagonal arrows run LeftUp, RightUp, RightDown, LeftDown, going clockwise from upper
        /// left after the four straight ones.
        /// </summary>
        public static Icon ArrowLeftUp
        {
            get { return GraphicsResources.ArrowLeftUp; }
        }

        public static Icon ArrowRightUp
        {
            get { return GraphicsResources.ArrowRightUp; }
        }

        public static Icon ArrowRightDown
        {
            get { return GraphicsResources.ArrowRightDown; }
        }

        public static Icon ArrowLeftDown
        {
            get { return GraphicsResources.ArrowLeftDown; }
        }

        /// <summary>
        /// Bull and Bear close the set, each returning the resource of the same name.
        /// </summary>
        public static Icon Bull
        {
            get { return GraphicsResources.Bull; }
        }

        public static Icon Bear
        {
            get { return GraphicsResources.Bear; }
        }
    }
}
