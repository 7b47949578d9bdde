namespace hg
{
    /// <summary>
    /// Outcome of one timed read of a playing sampler. The second names are the ones the main
    /// window's stepping loop reads: Advanced is Playing, EndOfStream is Ended, Error is Failed and
    /// None is Stopped.
    /// </summary>
    public enum FrameStatus
    {
        Stopped,
        Waiting,
        Playing,
        Ended,
        Failed,
        None = Stopped,
        Advanced = Playing,
        EndOfStream = Ended,
        Error = Failed
    }
}
