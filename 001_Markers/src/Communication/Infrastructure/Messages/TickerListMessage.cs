/*
 * Request for tickerlist.php, with every other part of the query inherited from
 * GroupedBusinessRequest.
 */
namespace Markers.Communication.Infrastructure.Messages
{    
    class TickerListMessage:GroupedBusinessRequest
    {
        public override string PageUri { get { return "tickerlist.php"; } }         
    }
}
