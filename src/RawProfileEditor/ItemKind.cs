namespace RawProfileEditor
{
    /// <summary>The fixed entries of the profile combo box.</summary>
    internal enum ItemKind
    {
        Document,
        Default,
        Custom
    }
}
