// Stand-in for the program's hidden-string lookup (ResourceStrings in the namespaces Resources2 and ir).
// The real table of texts is not part of these sources; every call form returns a placeholder made
// from the id ("_" + id: the same in upper and lower case, and valid in file, pipe and XML names).
// Nothing is decoded.
namespace Resources2
{
    public static class ResourceStrings
    {
        public static string agwv(int id) => "_" + id;
        public static string GetString(int id) => agwv(id);
        public static string Get(int id) => agwv(id);
        public static string GetText(int id) => agwv(id);
        public static string Lookup(int id) => agwv(id);
    }
}

namespace ir
{
    public static class ResourceStrings
    {
        public static string agwv(int id) => Resources2.ResourceStrings.agwv(id);
        public static string GetString(int id) => Resources2.ResourceStrings.agwv(id);
        public static string Get(int id) => Resources2.ResourceStrings.agwv(id);
        public static string GetText(int id) => Resources2.ResourceStrings.agwv(id);
        public static string Lookup(int id) => Resources2.ResourceStrings.agwv(id);
    }
}
