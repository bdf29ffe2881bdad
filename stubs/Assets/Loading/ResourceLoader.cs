// Stand-in for the loader of the product's hidden strings. It recovers no text: each id gives
// the same placeholder every call, one distinct per id, so the code that reads these strings runs
// while every hidden name, message and key stays unknown.
namespace Assets.Loading
{
    internal static class ResourceLoader
    {
        public static string ReadEmbeddedString(int id)
        {
            return "hidden-string-" + id;
        }
    }
}
