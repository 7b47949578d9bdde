namespace dk
{
    /// <summary>
    /// Where a document's settings came from. A named profile file is also called Manual (its
    /// path and name are kept); a document's own stored profile is Custom, also called Profile.
    /// </summary>
    public enum LoadMode
    {
        Document = 0,
        Default = 1,
        Custom = 2,
        Profile = 2,
        Named = 3,
        Manual = 3
    }
}
