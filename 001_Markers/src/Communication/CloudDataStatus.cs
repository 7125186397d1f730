namespace Markers.Communication
{
    /// <summary>
    /// Outcome of a data operation against the server.
    /// </summary>
    public enum CloudDataStatus
    {
        /// <summary>
        /// Operation not successfull
        /// </summary>
        Error,
        /// <summary>
        /// Data loaded
        /// </summary>
        Loaded,
        /// <summary>
        /// Data inserted
        /// </summary>
        Inserted,
        /// <summary>
        /// Data updated
        /// </summary>
        Updated
    }
}
