namespace Markers.Persistency
{
    /// <summary>
    /// Where the persisted state of an object stands. Unsaved is the default of a new object.
    /// </summary>
    public enum PersistencyState
    {
        Unsaved,
        Changed,
        NoPersistedData,
        SavedFromCurrentVersion,
        SavedFromNewerVersion
    }
}
