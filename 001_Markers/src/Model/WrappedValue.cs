using System.Collections.Generic;

namespace Markers.Model
{
    /// <summary>
    /// A value compared by content, used as the grouping key of the bar computations.
    /// </summary>
    public class WrappedValue<T>
    {
        public WrappedValue(T interval)
        {
            Interval = interval;
        }

        public T Interval { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as WrappedValue<T>;
            return other != null && EqualityComparer<T>.Default.Equals(Interval, other.Interval);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(Interval);
        }
    }
}
