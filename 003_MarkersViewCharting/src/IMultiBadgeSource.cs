namespace Markers.View.Charting
{
    /// <summary>
    /// A chart element that can be edited on the selection badge, which shows its BadgeName.
    /// </summary>
    public interface IMultiBadgeSource
    {
        string BadgeName { get; }
    }
}
