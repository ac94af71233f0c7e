/*
 * Collects warning strings grouped by category name and reports their count and presence. It shows
 * them with an initial message and offers Reset.
 */
using System.Reflection;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Forms
{
    [Obfuscation(Exclude = true)]
    public interface IUserWarnings
    {
        void AddWarning(string categoryName, string warning);
        IList<string> GetWarnings(string categoryName);
        int WarningsCount { get; }
        bool ContainsWarnings { get; }
        void DisplayWarnings(string initialMessage);
        void Reset();
    }
}
