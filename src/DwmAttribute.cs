/// <summary>
/// Window attributes of the Desktop Window Manager (DwmSetWindowAttribute and
/// DwmGetWindowAttribute), with the numbers dwmapi expects.
/// </summary>
public enum DwmAttribute
{
    TransitionsForceDisabled = 3,
    UseImmersiveDarkMode = 20,
    WindowCornerPreference = 33,
    BorderColor = 34,
    CaptionColor = 35,
    TextColor = 36
}
