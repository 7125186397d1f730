namespace Markers.View.Charting
{
    /// <summary>
    /// The choices of the ticker finder's filter buttons.
    /// </summary>
    public enum TickerFilterOptions
    {
        All,
        Indices,
        Currencies,
        MineralsAndEnergies,
        BET,
        ATX,
        DAX
    }
}
