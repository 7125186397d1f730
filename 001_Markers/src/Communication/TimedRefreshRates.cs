using System;
using System.Collections.Generic;
using System.Linq;

namespace Markers.Communication
{
    public class TimedRefreshRates
    {
        /// <summary>
        /// Callback timer refresh rate in seconds.
        /// </summary>
        [Obsolete]
        public int Best5 { get; internal set; }
        /// <summary>
        /// Callback timer refresh rate in seconds.
        /// </summary>
        [Obsolete]
        public int Intraday { get; internal set; }
        /// <summary>
        /// Callback timer refresh rate in seconds.
        /// </summary>
        public int Summary { get; internal set; }

        /// <summary>
        /// Callback timer refresh rate in seconds.
        /// </summary>
        public int AutoReconnect { get; internal set; }
        /// <summary>
        /// Callback timer refresh rate in seconds.
        /// </summary>
        public int Heartbeat { get; internal set; }
        /// <summary>
        /// Callback timer refresh rate in seconds.
        /// </summary>
        public int Ping { get; internal set; }

        public TimedRefreshRates(int best5 = 1, int intra = 1, int summary = 10)
        {
            Best5 = best5;
            Intraday = intra;
            Summary = summary;
            // These three are fixed here and change only through the internal setters.
            AutoReconnect = 30;
            Heartbeat = 60;
            Ping = 5;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(TimedRefreshRates a, TimedRefreshRates b)
        {
            // Casting to Object keeps these checks from calling this operator again; the same
            // instance, or both null, counts as equal.
            if ((Object)a == (Object)(b))
            {
                return true;
            }
            if ((Object)a == null || (Object)b == null)
            {
                return false;
            }
            // Only the three data intervals count here. Equals and GetHashCode stay
            // reference-based, so == can hold where Equals does not.
            return a.Best5 == b.Best5 && a.Intraday == b.Intraday && a.Summary == b.Summary;
        }

        public static bool operator !=(TimedRefreshRates a, TimedRefreshRates b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Uses only the three data intervals; with the defaults 1, 1 and 10 this gives one second.
        /// </summary>
        public TimeSpan ShortestDataRefreshRate { get { return new TimeSpan(0, 0, new List<int>{ Best5, Intraday, Summary }.Min()); } }
    }
}
