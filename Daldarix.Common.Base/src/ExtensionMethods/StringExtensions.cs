/*
 * String helpers for comparison-aware contains and replace, truncation with an ellipsis, and
 * removal of given characters. Also ordinal, case-insensitive compare, contains and equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class StringExtensions
    {
        public static Boolean Contains(this String source, String toCheck, StringComparison comp)
        {
            // For a null source, ?. gives null, and null >= 0 is false, so the result is false
            // instead of an exception.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static String Replace(this String source, String oldString, String newString, StringComparison comp)
        {
            if (oldString != null && oldString.Length == 0)
            {
                throw new ArgumentException("String cannot be of zero length.", "oldString");
            }

            // Searching resumes after the inserted text, so text inside a replacement is not
            // replaced again. Replacing "a" with "aa" in "ab" gives "aab", then IndexOf from 2
            // finds nothing.
            for (var index = source.IndexOf(oldString, comp);
                 index > -1;
                 index = source.IndexOf(oldString, index + newString.Length, comp))
            {
                // A null oldString throws from IndexOf; an empty one is rejected before the
                // loop.
                source = source.Remove(index, oldString.Length);
                source = source.Insert(index, newString);
            }
            return source;
        }

        /// <summary>
        /// The result never exceeds maxLen characters, ellipsis included: "abcdefgh".Truncate(5)
        /// gives "ab...". A maxLen below the ellipsis length is raised to it, so a long source can
        /// shrink to just "...".
        /// </summary>
        public static String Truncate(this String source, Int32 maxLen, String ellipsis = "...")
        {
            //ensure the maxLen param is at least as long as the ellipsis
            maxLen = Math.Max(maxLen, ellipsis.Length);

            // see if it exceeds the maximium length now
            return source.Length > maxLen
                       ? source.Substring(0, maxLen - ellipsis.Length) + ellipsis
                       : source;
        }

        public static String Filter(this String str, Char[] charsToRemove)
        {
            foreach (var c in charsToRemove)
            {
                str = str.Replace(c.ToString(), string.Empty);
            }

            return str;
        }

        /// <summary>
        /// These three compare ordinally, ignoring case, with no culture rules applied.
        /// </summary>
        public static Int32 CompareInvariantIgnoreCase(this String left, String right)
        {
            return String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        public static Boolean ContainsInvariantIgnoreCase(this String text, String value)
        {
            return text.Contains(value, StringComparison.OrdinalIgnoreCase);
        }

        public static Boolean EqualsInvariantIgnoreCase(this String left, String right)
        {
            return String.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }
}
