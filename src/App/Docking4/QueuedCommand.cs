namespace App.Docking4
{
    /// <summary>Where a queued request to open files came from.</summary>
    internal enum CaptureSource
    {
        Primary,
        Secondary,
    }

    /// <summary>
    /// A request to open files, queued by the main window until its queue timer processes it.
    /// </summary>
    internal sealed class QueuedCommand
    {
        private readonly string[] items;

        public QueuedCommand(long sequence, CaptureSource source, string[] items)
        {
            Sequence = sequence;
            Source = source;
            this.items = items ?? new string[0];
        }

        public long Sequence { get; }

        public CaptureSource Source { get; }

        /// <summary>A copy of the paths, so the caller cannot change the queued ones.</summary>
        public string[] CopyItems()
        {
            return (string[])items.Clone();
        }

        public int Length()
        {
            return items.Length;
        }
    }
}
