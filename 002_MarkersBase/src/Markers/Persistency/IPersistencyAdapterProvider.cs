namespace Markers.Persistency
{
    /// <summary>
    /// An object whose state is saved through an adapter: UpdateAdapter copies the live state into
    /// Adapter, RestoreFromAdapter applies Adapter to the object.
    /// </summary>
    public interface IPersistencyAdapterProvider<T> where T : PersistencyAdapter
    {
        T Adapter { get; set; }
        void UpdateAdapter();
        void RestoreFromAdapter();
    }
}
