/*
 * Turns a generic sound atom into the class for its version. It chooses that class by Version,
 * then copies the already-parsed header fields onto the new object.
 */
using System;
using Daldarix.MetadataInjector.Engine;
using Daldarix.MetadataInjector.Exceptions;

namespace Daldarix.MetadataInjector.Models.Atoms.SoundSampleDescriptor
{
    public class VersionedSoundAtom : BaseSoundAtom, ITransformableAtom
    {

        public VersionedSoundAtom(RawAtom parent, string name) : 
            base(parent, name)
        {
        }

        /// <summary>
        /// Version 0, 1 or 2 selects the matching descriptor class, and any other value throws
        /// UnhandledAtomVersionException. The new atom gets this atom's Parent and Name.
        /// </summary>
        public RawAtom GetVersionedAtom()
        {
            BaseSoundAtom converted;

            switch (Version)
            {
                case 0:
                    converted = new SoundDescriptorV0Atom(Parent, Name);
                    break;

                case 1:
                    converted = new SoundDescriptorV1Atom(Parent, Name);
                    break;

                case 2:
                    converted = new SoundDescriptorV2Atom(Parent, Name);
                    break;

                default:
                    throw new UnhandledAtomVersionException(Name, Version);
            }

            // Copies the six header values so the replacement keeps them; the fields that each
            // versioned class adds are not filled here.
            converted.Size = Size;
            converted.Reserved = Reserved;
            converted.DataReferenceIndex = DataReferenceIndex;
            converted.Version = Version;
            converted.RevisionLevel = RevisionLevel;
            converted.Vendor = Vendor;

            return converted;
        }
    }
}
