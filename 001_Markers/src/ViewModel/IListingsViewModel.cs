/*
 * Looks up tickers for an index id, either filtered by a list of instrument types or by logical
 * group.
 */
using System.Collections.Generic;
using Markers.Base;
using Markers.Compatibility.Charting;

namespace Markers.ViewModel
{
    public interface IListingsViewModel
    {
        IEnumerable<TickerItem> GetTickersOf(int indexId, List<InstrumentType> instrumentTypeList);
        IEnumerable<TickerItem> GetTickersByLogicalGroup(int indexId);
    }
}
