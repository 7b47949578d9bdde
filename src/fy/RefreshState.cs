namespace fy
{
    /// <summary>
    /// Where the licence stands after its last check. The refresh timer stops asking the server
    /// while the licence is suspended or revoked.
    /// </summary>
    internal enum RefreshState
    {
        /// <summary>No check has run yet.</summary>
        Unknown = 0,
        /// <summary>The last check passed.</summary>
        Active = 1,
        /// <summary>The licence could not be confirmed online within its offline allowance.</summary>
        Suspended = 2,
        /// <summary>The licence server refused the licence.</summary>
        Revoked = 3
    }
}
