namespace Markers.Model
{
    /// <summary>
    /// A menu group of the ticker list, or a market group of the market tree.
    /// </summary>
    public class LogicalGroup : TickerGroup
    {
    }
}
