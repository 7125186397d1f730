namespace Markers.Persistency
{
    /// <summary>
    /// Base of the serializable snapshots that objects copy their state into (UpdateAdapter) and
    /// restore it from (RestoreFromAdapter).
    /// </summary>
    public class PersistencyAdapter
    {
        public PersistencyState State { get; set; }
    }
}
