/*
 * Defines an exception recording that an atom had the wrong number of child nodes. The atom name,
 * expected count and actual count are read-only properties, and every constructor sets all three
 * exactly once.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class MetadataNodeCountException : Exception
    {
        /// <summary>
        /// Builds the message from the three values and chains to the message overload; e.g. atom
        /// "abcd", expected 2, actual 3 gives "Atom 'abcd' should have 2 nodes - actual: 3".
        /// </summary>
        public MetadataNodeCountException(string atom, uint expectedCount, int actualCount) :
            this($"Atom '{atom}' should have {expectedCount} nodes - actual: {actualCount}", atom, expectedCount, actualCount)
        {
        }

        public MetadataNodeCountException(string message, string atom, uint expectedCount, int actualCount) : base(message)
        {
            Atom = atom;
            ExpectedCount = expectedCount;
            ActualCount = actualCount;
        }

        public MetadataNodeCountException(string message, Exception innerException, string atom, uint expectedCount, int actualCount) : base(message, innerException)
        {
            Atom = atom;
            ExpectedCount = expectedCount;
            ActualCount = actualCount;
        }

        public string Atom { get; }
        public uint ExpectedCount { get; }
        public int ActualCount { get; }

        /// <summary>
        /// Reads the three properties back under their nameof keys, so renaming a property also
        /// changes the key it is looked up under.
        /// </summary>
        protected MetadataNodeCountException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
            Atom = (string) serializationInfo.GetValue(nameof(Atom), typeof(string));
            ExpectedCount = (uint) serializationInfo.GetValue(nameof(ExpectedCount), typeof(uint));
            ActualCount = (int) serializationInfo.GetValue(nameof(ActualCount), typeof(int));
        }

    }
}
