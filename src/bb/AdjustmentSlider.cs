namespace bb
{
    /// <summary>
    /// A control that shows its own active or inactive look; a section view hands it the state
    /// instead of recolouring its children.
    /// </summary>
    public interface AdjustmentSlider
    {
        void SetAdjustmentVisualState(bool active);
    }
}
