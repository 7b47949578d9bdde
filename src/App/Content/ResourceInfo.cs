/*
 * Holds four text fields and an enabled flag for a resource, each with a plain getter and setter.
 * A new instance starts with null strings and enabled set to false. Construction runs the
 * bootstrap call before the creation hook.
 */
namespace App.Content
{
    public sealed partial class ResourceInfo
    {
        private string title;
        private string subtitle;
        private string summary;
        private string note;
        private bool enabled;
        public string GetTitle() => title;
        public void SetTitle(string value) => title = value;
        public string GetSubtitle() => subtitle;
        public void SetSubtitle(string value) => subtitle = value;
        public string GetSummary() => summary;
        public void SetSummary(string value) => summary = value;
        public string GetNote() => note;
        public void SetNote(string value) => note = value;
        public bool IsEnabled() => enabled;
        public void SetEnabled(bool value) => enabled = value;

        public ResourceInfo() { Initialize(); OnCreated(this); }

        internal static bool AlwaysTrue() => true;
        internal static bool AlwaysFalse() => false;
        internal static void Initialize() { Diagnostics2.Bootstrapper.EnsureInitialized(); }
        /// <summary>
        /// The body is empty, so the constructor's last call does nothing.
        /// </summary>
        internal static void OnCreated(object info) { }
    }
}
