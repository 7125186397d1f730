/*
 * Context menu choices with explicit values 0 to 14, so reordering the members keeps each one's
 * number unchanged.
 */
namespace Markers.View
{
    public enum ContextMenuOption
    {
        Trades = 0,
        Offers = 1,
        Chart = 2,
        ChartingPlanningArea = 3,
        Screenshot = 4,
        Settings = 5,
        FilterNewWorksheet = 6,
        FilterActualWorksheet = 7,
        AllChartDrawingDelete = 8,
        Print = 9,
        PrintPreView = 10,
        TickerFilter = 11,
        Infopanel = 12,
        StrategySave = 13,
        StrategyDelete = 14,
    }
}
