using Diagnostics2;

namespace InfoPanels
{
    public partial class DetailsPanel
    {
        /// <summary>The start-up hook each panel and row calls as it is built (as ResetState).</summary>
        internal static void ApplyStyle(object control) { Bootstrapper.EnsureInitialized(); }
    }
}
