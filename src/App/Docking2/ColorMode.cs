namespace App.Docking2
{
    /// <summary>
    /// Units of the RGB and HSB readouts of the histogram panel; a click on a readout steps
    /// Percent, Normalized, Byte and back to Percent.
    /// </summary>
    public enum ColorMode
    {
        Percent,
        Normalized,
        Byte
    }
}
