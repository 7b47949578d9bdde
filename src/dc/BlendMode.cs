namespace dc
{
    /// <summary>
    /// Two-way blend choice; the second value is named Additive, Multiply or Gaussian by its callers.
    /// </summary>
    public enum BlendMode
    {
        Normal = 0,
        Additive = 1,
        Multiply = 1,
        Gaussian = 1
    }
}
