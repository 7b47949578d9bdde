namespace Bayer.Demosaicing
{
    /// <summary>The colour filter site of a Bayer pixel; All counts a pixel in every channel.</summary>
    internal enum CfaColor
    {
        Red = 0,
        GreenRed = 1,
        GreenBlue = 2,
        Blue = 3,
        All = 4
    }
}
