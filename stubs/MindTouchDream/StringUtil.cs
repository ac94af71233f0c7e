// Stand-in for MindTouch Dream: string extensions it puts in namespace System.
namespace System
{
    public static class StringUtil
    {
        public static int IndexOfInvariantIgnoreCase(this string text, string value)
        {
            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase);
        }

        public static int CompareInvariantIgnoreCase(string left, string right)
        {
            return string.Compare(left, right, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
