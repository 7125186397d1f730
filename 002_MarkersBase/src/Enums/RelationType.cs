namespace Markers.Base.Enums
{
    /// <summary>
    /// The relation a comparison must satisfy.
    /// </summary>
    public enum RelationType
    {
        Smaller,
        Bigger,
        Equal,
        SmallerEqual,
        BiggerEqual
    }
}
