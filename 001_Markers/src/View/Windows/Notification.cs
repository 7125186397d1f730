namespace Markers.View.Windows
{
    /// <summary>
    /// One strategy signal shown in the NotifiactionsWindow.
    /// </summary>
    public class Notification
    {
        public string Title { get; set; }

        public string StrategyName { get; set; }

        /// <summary>
        /// Path of the signal's icon, e.g. /Markers;component/Resources/Long-Open.png.
        /// </summary>
        public string ImageUrl { get; set; }

        public string Message { get; set; }
    }
}
