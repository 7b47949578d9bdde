namespace PixelScope
{
    /// <summary>How a profile is applied to a document.</summary>
    public enum ImportMode
    {
        /// <summary>Every chosen section the document supports.</summary>
        Standard,
        /// <summary>As Standard, from a direct load.</summary>
        Apply,
        /// <summary>As Standard, together with the decode settings shown to the user first.</summary>
        WithDecode,
        /// <summary>The decode is resolved again before the state is written.</summary>
        Reload,
        /// <summary>The raw and YUV decode sections are left out.</summary>
        AdjustmentsOnly
    }
}
