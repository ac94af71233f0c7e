/*
 * Defines an exception for an atom code that matched no creation condition. The atom is kept as
 * its raw uint code, and the default message shows that code both as text and as hex.
 */
using System;
using System.Runtime.Serialization;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.Exceptions
{
    [Serializable]
    public class UnmetConditionForAtomCreationException : Exception
    {
        public uint Atom { get; }

        /// <summary>
        /// ToBytes gives host byte order, and ToAscii reverses it on little-endian hosts, so on
        /// every host the characters read most significant byte first. The x4 format pads to at
        /// least four hex digits, so a full four-byte code prints as eight.
        /// </summary>
        public UnmetConditionForAtomCreationException(uint atom) :
            this($"Atom {atom.ToBytes().ToAscii()} ({atom:x4}) did not meet any creation conditions.", atom)
        {
        }

        public UnmetConditionForAtomCreationException(string message, uint atom) : base(message)
        {
            Atom = atom;
        }

        public UnmetConditionForAtomCreationException(string message, Exception innerException, uint atom) : base(message, innerException)
        {
            Atom = atom;
        }

        protected UnmetConditionForAtomCreationException(SerializationInfo serializationInfo, StreamingContext streamingContext) : 
            base (serializationInfo, streamingContext)
        {
            Atom = (uint) serializationInfo.GetValue(nameof(Atom), typeof(uint));
        }

    }
}
