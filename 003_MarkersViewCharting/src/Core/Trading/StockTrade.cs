/*
 * Holds one trade's price and date. The constructor sets both, and after that they can be changed
 * only from code inside the same assembly.
 */
using System;
using System.Windows.Controls.DataVisualization.Charting;
using Markers.Compatibility.Charting;

namespace Markers.View.Charting.Core.Trading
{
    public class StockTrade
    {
        public decimal Price { get; internal set; }
        public DateTime Date { get; internal set; }

        public StockTrade(decimal price, DateTime date)
        {
            Price = price;
            Date = date;
        }
    }
}
