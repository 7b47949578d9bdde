namespace fa
{
    /// <summary>
    /// The actions the main window hands to a document (ImageDockContent.HandleChange).
    /// </summary>
    public enum ActionKind
    {
        UpdateFilter,
        ToggleVisibility,
        ArrangeAll,
        Layout,
        ArrangeDocked,
        FitToViewport,
        ResetLayout,
        StepBackward,
        Advance,
        StepForward,
        Grayscale,
        FilterDialog,
        RotateClockwise,
        Activate,
        RefreshDockLayout,
        Refresh,
        DocumentChanged,
        // The main window's name for UpdateFilter: the document duplicates itself.
        Duplicate = UpdateFilter,
    }
}
