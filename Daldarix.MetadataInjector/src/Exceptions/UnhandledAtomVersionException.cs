/*
 * Defines an exception for an atom whose version number has no handler, keeping the atom name and
 * version as read-only properties. VersionedSoundAtom throws it for any version other than 0, 1 or
 * 2.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class UnhandledAtomVersionException : Exception
    {
        /// <summary>
        /// Formats the message from both values; e.g. atom "abcd" with version 3 gives "Atom abcd
        /// does not have a handler for version '3'".
        /// </summary>
        public UnhandledAtomVersionException(string atomName, int version) : this($"Atom {atomName} does not have a handler for version '{version}'", atomName, version)
        {}

        public UnhandledAtomVersionException(string message, string atomName, int version) : base(message)
        {
            AtomName = atomName;
            Version = version;
        }

        public UnhandledAtomVersionException(string message, Exception innerException, string atomName, int version) : base(message, innerException)
        {
            AtomName = atomName;
            Version = version;
        }

        public string AtomName { get; }
        public int Version { get; }

        protected UnhandledAtomVersionException(SerializationInfo serializationInfo, StreamingContext streamingContext) : 
            base(serializationInfo, streamingContext)
        {
            AtomName = (string) serializationInfo.GetValue(nameof(AtomName), typeof(string));
            Version = (int) serializationInfo.GetValue(nameof(Version), typeof(int));
        }

    }
}
