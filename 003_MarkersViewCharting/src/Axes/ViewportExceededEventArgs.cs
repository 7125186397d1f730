/*
 * Event data for a request for more data when the viewport goes past what is loaded. The request
 * type decides which properties the constructor fills, and the rest keep their defaults of null,
 * zero or false.
 */
using System;

namespace Markers.View.Charting.Axes
{
    public class ViewportExceededEventArgs : EventArgs
    {
        public enum RequestType
        {
            Amount,
            DateRange,
            StartDate
        }
        public DateTime? StartDate { get; protected set; }
        public DateTime? EndDate { get; protected set; }
        
        public int Skip { get; protected set; }
        public int Take { get; protected set; }

        public bool FristLoad { get; protected set; }

        public RequestType Type { get; protected set; }

        public ViewportExceededEventArgs(RequestType type, int take, int skip = 0, DateTime? start = null, DateTime? end = null, bool firstLoad = false)
        {
            Type = type;

            // DateRange reads start.Value and end.Value, so both must be non-null or
            // InvalidOperationException is thrown; StartDate copies start as is, null included.
            // For example, (Amount, 100, 200) gives Take 100, Skip 200 and no dates.
            switch (type)
            {
                case RequestType.DateRange:
                    StartDate = start.Value;
                    EndDate = end.Value;
                    break;
                case RequestType.Amount:
                    Take = take;
                    Skip = skip;
                    FristLoad = firstLoad;
                    break;
                case RequestType.StartDate:
                    StartDate = start;
                    break;
            }
        }
    }
}
