/*
 * The console side of the user-warning sink prints each warning as category and text as it arrives
 * and stores nothing, so queries come back empty.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Forms
{
    public partial class ConsoleUserWarnings
    {
        /// <summary>
        /// Warnings go straight to the console and are not kept.
        /// </summary>
        public void AddWarning(string categoryName, string warning)
        {
            Console.WriteLine("{0}: {1}", categoryName, warning);
        }

        public IList<string> GetWarnings(string categoryName)
        {
            // Always a fresh empty list, because nothing is stored.
            return new List<string>();
        }

        public void DisplayWarnings(string initialMessage)
        {
            Console.WriteLine(initialMessage);
        }

        /// <summary>
        /// Nothing to clear, since no warnings are kept.
        /// </summary>
        public void Reset()
        {
        }
    }
}
