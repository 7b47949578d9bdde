namespace Formatting
{
    /// <summary>
    /// How a frame sequence is played back: its frame rate (repeat count per second) and looping.
    /// </summary>
    public sealed partial class FormatSpec
    {
        /// <summary>
        /// Limits a frame rate to 1..300 frames per second, the range the frame player accepts;
        /// 0 becomes 1 and 1000 becomes 300.
        /// </summary>
        public static int ClampRepeat(int rate)
        {
            if (rate < 1) return 1;
            if (rate > 300) return 300;
            return rate;
        }
    }
}
