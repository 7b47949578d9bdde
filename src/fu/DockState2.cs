namespace fu
{
    /// <summary>
    /// The licensed features and window states that a session check is asked about
    /// (Session.SessionGuard names each feature in its refusal message).
    /// </summary>
    public enum DockState2
    {
        None,
        General,
        init_pg,
        init_pc,
        Video_Capture,
        Video_Playback,
        Measurement,
        Export,
        Analysis,
        Compare,
        Document,
        Float,
        Visible,
        Unknown,
    }
}
