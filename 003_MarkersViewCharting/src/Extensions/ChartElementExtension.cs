/*
 * Reports whether a chart element's runtime type exactly equals one of the given types; subclasses
 * never match, and an empty group returns false.
 */
using System;

namespace Markers.View.Charting.Extensions
{
    public static class ChartElementExtension
    {
        public static bool PartOf(this ChartElement ce, params Type[] group)
        {
            var type = ce.GetType();
            foreach (var t in group)
            {
                if (t == type)
                    return true;
            }
            return false;
        }
    }
}
