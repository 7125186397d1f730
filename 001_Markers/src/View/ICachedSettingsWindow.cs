namespace Markers.View
{
    /// <summary>
    /// Settings window that caches its source and applies the cached changes only on confirmation.
    /// </summary>
    internal interface ICachedSettingsWindow<T>
    {
        /// <summary>
        /// SettingsSource
        /// </summary>
        T SettingsSource { get; set; }

        /// <summary>
        /// Caching ViewModel data informations
        /// </summary>
        void SetupCache();

        /// <summary>
        /// Update view settings
        /// </summary>
        void ConfirmUpates();
    }
}
