/*
 * Computes the end of a ray that starts at a point and runs w pixels to the right. Its rise is a
 * slope taken from a scaled x or y span, and a zero divisor leaves the ray flat.
 */
using System.Drawing;

namespace Markers.View.Charting.Drawings
{
    internal static class GannPointCalc
    {
        #region public functions

        public static PointF GetTopPoint(PointF point, float xDiff, float yDiff, float w, float percent)
        {
            var p1 = xDiff * percent;
            float p2ToP1 = 0;
            if (p1 != 0)
            {
                // Example: xDiff 100, yDiff 50, percent 0.5 and w 20 give p1 50 and a rise of 20,
                // so the returned point sits 20 px higher.
                p2ToP1 = (yDiff / p1) * w;
            }

            return new PointF(point.X + w, point.Y - p2ToP1);
        }

        public static PointF GetRightPoint(PointF point, float xDiff, float yDiff, float w, float percent)
        {
            float temp = yDiff * percent;
            float tempX = 0.0f;
            if (xDiff != 0)
            {
                tempX = temp / xDiff * w;
            }

            return new PointF(point.X + w, point.Y - tempX);
        }

        #endregion
    }
}
