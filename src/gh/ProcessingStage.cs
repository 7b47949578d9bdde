namespace gh
{
    /// <summary>How far the pixels of an image descriptor were processed.</summary>
    public enum ProcessingStage
    {
        None = 0,
        Raw = 1,
        Converted = 2
    }
}
