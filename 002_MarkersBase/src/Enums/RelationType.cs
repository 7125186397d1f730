namespace Markers.Base.Enums
{
    /// <summary>
    /// The relation a comparison must satisfy. None (-1) is the relation of a new rule before one
    /// is chosen; no comparison satisfies it.
    /// </summary>
    public enum RelationType
    {
        None = -1,

        Smaller,
        Bigger,
        Equal,
        SmallerEqual,
        BiggerEqual
    }
}
