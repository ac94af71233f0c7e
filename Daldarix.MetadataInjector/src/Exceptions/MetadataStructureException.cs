/*
 * Defines an exception for a malformed atom structure, carrying the name of the offending atom in
 * the read-only Atom property.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class MetadataStructureException : Exception
    {
        /// <summary>
        /// Sets only Atom, so the message falls back to the default text that Exception supplies.
        /// </summary>
        public MetadataStructureException(string atom)
        {
            Atom = atom;
        }

        public MetadataStructureException(string message, string atom) : base(message)
        {
            Atom = atom;
        }

        public MetadataStructureException(string message, Exception innerException, string atom) : base(message, innerException)
        {
            Atom = atom;
        }

        public string Atom { get; }

        /// <summary>
        /// Looks Atom up under its nameof key in the serialization data.
        /// </summary>
        protected MetadataStructureException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
            Atom = (string) serializationInfo.GetValue(nameof(Atom), typeof(string));
        }

    }
}
