/*
 * Event data that says which end of a date range changed, Start or End, and gives that end's new
 * value.
 */
using System;

namespace Markers.View.Charting
{
    public class DateChangeEventArgs : EventArgs
    {
        public enum Target { Start, End }

        public Target TargetDate { get; protected set; }

        public DateTime Value { get; protected set; }

        public DateChangeEventArgs(Target target, DateTime dt)
        {
            TargetDate = target;
            Value = dt;
        }
    }

}
