/*
 * Compare walks both strings with separate indexes, comparing other characters one at a time
 * without regard to case and whole digit runs as numbers, and falls back to what is left once one
 * string ends.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Orders the text of items with runs of digits compared by number, so "frame2" comes before
    /// "frame10".
    /// </summary>
    public class GenericAlphaNumericComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y)
        {
            // Nulls become empty strings, so null equals "" and sorts before any non-empty text.
            string a = x?.ToString() ?? string.Empty;
            string b = y?.ToString() ?? string.Empty;
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i, startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    // Leading zeros are dropped and the runs compared by length, then ordinally,
                    // so numbers of any size work without parsing; "007" and "7" count as equal.
                    string numberA = a.Substring(startA, i - startA).TrimStart('0');
                    string numberB = b.Substring(startB, j - startB).TrimStart('0');
                    int result = numberA.Length != numberB.Length
                        ? numberA.Length.CompareTo(numberB.Length)
                        : string.CompareOrdinal(numberA, numberB);
                    if (result != 0) return result;
                }
                else
                {
                    int result = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (result != 0) return result;
                    i++;
                    j++;
                }
            }

            // Leftover characters decide: "frame" comes before "frame1", and equal remainders give
            // 0.
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
