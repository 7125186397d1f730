/*
 * Holds one trade record: its strategy status, the stock data bar it belongs to, and a Guid.
 */
using Markers.Base.Enums;
using Markers.Compatibility.Charting;
using System;

namespace Markers.View.Charting.Core.Trading
{
  public class TradeItem
  {
    public StrategyStatus Status { get; set; }

    public StockDataItem StockDataItem { get; set; }

    public Guid Guid { get; set; }
  }
}
