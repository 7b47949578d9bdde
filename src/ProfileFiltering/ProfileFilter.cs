using System.Collections.Generic;
using PixelScope;

namespace ProfileFiltering
{
    /// <summary>
    /// The outcome of preparing a profile for a document: the state before (Target) and after
    /// (Label) the chosen sections, the sections chosen, and the import mode.
    /// </summary>
    internal sealed class ProfileFilter
    {
        public object Target;
        public object Label;
        public HashSet<string> ExcludedNames;
        public ImportMode Scope;

        /// <summary>The section takes part in this import.</summary>
        public bool ContainsName(string name) => ExcludedNames != null && ExcludedNames.Contains(name);

        /// <summary>No section takes part.</summary>
        public bool IsExcluded() => ExcludedNames == null || ExcludedNames.Count == 0;
    }
}
