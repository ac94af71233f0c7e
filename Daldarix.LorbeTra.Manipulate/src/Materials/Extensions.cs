/*
 * Collapses every run of whitespace in a string, including tabs and line breaks, into one space,
 * so lines split predictably on a single space.
 */
using System.Text.RegularExpressions;

namespace Daldarix.LorbeTra.Manipulate.Materials
{
    public static class Extensions
    {
        private static readonly Regex regex = new Regex(@"\s+");
        public static string ReplaceWhiteSpaces(this string str) => regex.Replace(str, " ");
    }
}
