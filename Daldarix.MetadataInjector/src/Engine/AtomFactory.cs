/*
 * Maps four-character atom type codes to the model classes that parse them, and builds one atom
 * per call from the type, size, offset and data read for it. Initialize fills a single static list
 * of AtomRegistration entries. It must run before GetAtom, because with an empty list every type
 * becomes an UnknownAtom. GetAtom takes the registrations whose key equals the input type, asks
 * each in turn whether its condition allows creation, and creates the first that agrees by
 * reflection. It then copies the raw fields onto the new atom and, for transformable atoms,
 * returns their versioned form instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.MetadataInjector.Engine.Strategies;
using Daldarix.MetadataInjector.ExtensionMethods;
using Daldarix.MetadataInjector.Exceptions;
using Daldarix.MetadataInjector.Models;
using Daldarix.MetadataInjector.Models.Atoms;
using Daldarix.MetadataInjector.Models.Atoms.SoundSampleDescriptor;
using Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor;
using Daldarix.MetadataInjector.Models.Atoms.VideoSampleDescriptor.Extensions;

namespace Daldarix.MetadataInjector.Engine {

    public class AtomFactory {
        /// <summary>
        /// Holds the entries sorted by Key once Initialize has run; several entries may share a
        /// key, and GetAtom considers every entry with a given key.
        /// </summary>
        private static readonly List<AtomRegistration> RegisteredAtoms = new List<AtomRegistration>();

        /// <summary>
        /// Appends to the shared list without clearing it, so it is meant to run once. String keys
        /// are turned into numbers by AtomRegistration through ToUInt32, so they compare directly
        /// with the numeric type GetAtom receives.
        /// </summary>
        public static void Initialize() {
            RegisteredAtoms.Add(new AtomRegistration("co64", typeof(Co64Atom)));
            RegisteredAtoms.Add(new AtomRegistration("ctts", typeof(CttsAtom)));
            RegisteredAtoms.Add(new AtomRegistration("dinf", typeof(DinfAtom)));
            RegisteredAtoms.Add(new AtomRegistration("dref", typeof(DrefAtom)));
            RegisteredAtoms.Add(new AtomRegistration("edts", typeof(EdtsAtom)));
            RegisteredAtoms.Add(new AtomRegistration("elst", typeof(ElstAtom)));
            RegisteredAtoms.Add(new AtomRegistration("free", typeof(FreeAtom)));
            RegisteredAtoms.Add(new AtomRegistration("ftyp", typeof(FtypAtom)));
            RegisteredAtoms.Add(new AtomRegistration("hdlr", typeof(HdlrAtom)));
            RegisteredAtoms.Add(new AtomRegistration("ilst", typeof(IlstAtom)));
            RegisteredAtoms.Add(new AtomRegistration("iods", typeof(IodsAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mdat", typeof(MdatAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mdhd", typeof(MdhdAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mdia", typeof(MdiaAtom)));
            RegisteredAtoms.Add(new AtomRegistration("meta", typeof(MetaAtom)));
            RegisteredAtoms.Add(new AtomRegistration("minf", typeof(MinfAtom)));
            RegisteredAtoms.Add(new AtomRegistration("moov", typeof(MoovAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mvhd", typeof(MvhdAtom)));
            RegisteredAtoms.Add(new AtomRegistration("rsrc", typeof(RsrcAtom)));
            RegisteredAtoms.Add(new AtomRegistration("smhd", typeof(SmhdAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stbl", typeof(StblAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stco", typeof(StcoAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stsc", typeof(StscAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stsd", typeof(StsdAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stss", typeof(StssAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stsz", typeof(StszAtom)));
            RegisteredAtoms.Add(new AtomRegistration("stts", typeof(SttsAtom)));
            RegisteredAtoms.Add(new AtomRegistration("tkhd", typeof(TkhdAtom)));
            RegisteredAtoms.Add(new AtomRegistration("trak", typeof(TrakAtom)));
            RegisteredAtoms.Add(new AtomRegistration("udta", typeof(UdtaAtom)));
            RegisteredAtoms.Add(new AtomRegistration("url ", typeof(UrlAtom)));
            RegisteredAtoms.Add(new AtomRegistration("uuid", typeof(UuidAtom)));
            RegisteredAtoms.Add(new AtomRegistration("vmhd", typeof(VmhdAtom)));
            RegisteredAtoms.Add(new AtomRegistration("Xtra", typeof(XtraAtom)));
            RegisteredAtoms.Add(new AtomRegistration("avcC", typeof(AvcCAtom)));
            RegisteredAtoms.Add(new AtomRegistration("clap", typeof(ClapAtom)));
            RegisteredAtoms.Add(new AtomRegistration("colr", typeof(ColrAtom)));
            RegisteredAtoms.Add(new AtomRegistration("esds", typeof(EsdsAtom)));
            RegisteredAtoms.Add(new AtomRegistration("fiel", typeof(FielAtom)));
            RegisteredAtoms.Add(new AtomRegistration("gama", typeof(GamaAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mjht", typeof(MjhtAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mjqt", typeof(MjqtAtom)));
            RegisteredAtoms.Add(new AtomRegistration("pasp", typeof(PaspAtom)));
            // Every key from here to the yuv2 entry maps to the one class
            // VideoSampleDescriptorAtom; GetAtom passes such atoms their type as text so each
            // instance knows the code it was built for.
            RegisteredAtoms.Add(new AtomRegistration("2vuY", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("avc1", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("cvid", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("dvc ", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("dvcp", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("gif ", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("h263", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("jpeg", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("kpcd", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mjpa", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mjpb", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mp4v", typeof(VideoSampleDescriptorAtom)));
            // The code "raw " is registered twice, here for video and below for sound. Each entry
            // carries a LeafOfNodeTypeStrategy and its own ConditionData whose ConditionType is
            // "vide" or "soun". CanInstantiate lets that strategy decide which of the two classes
            // a given "raw " atom becomes.
            RegisteredAtoms.Add(new AtomRegistration("raw ", typeof(VideoSampleDescriptorAtom), new LeafOfNodeTypeStrategy(), new ConditionData { ConditionType = "vide".ToUInt32() }));
            RegisteredAtoms.Add(new AtomRegistration("rle ", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("rpza", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("smc ", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("SVQ1", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("SVQ3", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("tiff", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("png ", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("v210", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("v216", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("v308", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("v408", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("v410", typeof(VideoSampleDescriptorAtom)));
            RegisteredAtoms.Add(new AtomRegistration("yuv2", typeof(VideoSampleDescriptorAtom)));
            // From here to the ac-3 entry every key maps to VersionedSoundAtom.
            RegisteredAtoms.Add(new AtomRegistration(0, typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("NONE", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("raw ", typeof(VersionedSoundAtom), new LeafOfNodeTypeStrategy(), new ConditionData { ConditionType = "soun".ToUInt32() }));
            RegisteredAtoms.Add(new AtomRegistration("twos", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("sowt", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("MAC3", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("MAC6", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("ima4", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("fl32", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("fl64", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("in24", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("in32", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("ulaw", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("alaw", typeof(VersionedSoundAtom)));
            // These keys, like the 0 above, are given as numbers rather than text; they still
            // match input.Type by plain equality.
            RegisteredAtoms.Add(new AtomRegistration(1836253186, typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration(1836253201, typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("dvca", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("QDMC", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("QDM2", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("Qclp", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration(1836253269, typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration(".mp3", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("mp4a", typeof(VersionedSoundAtom)));
            RegisteredAtoms.Add(new AtomRegistration("ac-3", typeof(VersionedSoundAtom)));
            // The sort compares Key alone and List.Sort is not stable, so entries that share a
            // key, such as the two "raw " ones, have no fixed order relative to each other. The
            // choice between them comes from their conditions, not from their position.
            RegisteredAtoms.Sort((a, b) => a.Key.CompareTo(b.Key));
        }

        /// <summary>
        /// Throws UnmetConditionForAtomCreationException when the type is registered but no
        /// matching registration's condition passes. An unregistered type does not throw here and
        /// yields an UnknownAtom. generateDisplayData is only stored on the atom.
        /// </summary>
        public static RawAtom GetAtom(FactoryInput input, bool generateDisplayData) {
            RawAtom result = null;
            // A linear scan over all registrations: input type "moov" yields the single MoovAtom
            // entry, while "raw " yields both the video and the sound entry.
            List<AtomRegistration> availableAtoms = RegisteredAtoms.Where(ra => ra.Key == input.Type).ToList();
            if (availableAtoms.Any()) {
                foreach (AtomRegistration item in availableAtoms) {
                    // Entries without a condition pass at once, so for most keys the first and
                    // only match is created.
                    if (item.CanInstantiate(input.Parent, input.Type, input.Size, input.Data)) {
                        // These two classes serve many codes, so their constructors also receive
                        // the type turned back into four-character text; every other class is
                        // built from the parent alone.
                        if (item.AtomType == typeof(VideoSampleDescriptorAtom) || item.AtomType == typeof(VersionedSoundAtom)) {
                            result = (RawAtom)Activator.CreateInstance(item.AtomType, input.Parent, input.Type.ToBytes(false).ToAscii(true));
                        } else {
                            result = (RawAtom)Activator.CreateInstance(item.AtomType, input.Parent);
                        }

                        // Stops at the first registration that agrees, so later entries with the
                        // same key are not consulted.
                        break;
                    }
                }

                if (result == null) {
                    throw new UnmetConditionForAtomCreationException(input.Type);
                }
            } else {
                // No registration exists for this code, so the atom is kept as an UnknownAtom
                // named by its code text.
                result = new UnknownAtom(input.Parent, input.Type.ToBytes(false).ToAscii(true));
            }

            // The factory, not the atom constructors, sets the source offset, sizes, payload and
            // display flag, so every atom, including UnknownAtom, carries the input as it was
            // read.
            result.SourceOffset = input.Offset;
            result.Size = input.Size;
            result.BigSize = input.BigSize;
            result.Data = input.Data;
            result.ShouldGenerateDisplayData = generateDisplayData;
            // This step runs last, once the data is set, so a transformable atom can build its
            // version-specific form from it. The caller gets the returned object, not the one
            // filled above.
            if (result is ITransformableAtom) {
                result = (result as ITransformableAtom).GetVersionedAtom();
            }

            return result;
        }
    }
}
