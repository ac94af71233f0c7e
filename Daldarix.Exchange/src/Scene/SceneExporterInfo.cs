/*
 * Describes, in a form both serializable and data-contract-ready, what a scene exporter produces:
 * flags for each data category, a coordinate system matrix, whether temporary textures are deleted
 * afterwards, and a map from file type description to its file patterns. Both add overloads end in
 * Dictionary.Add, so a repeated description throws ArgumentException. Each pattern set is copied
 * into a new List, so later changes to the caller's sequence do not reach the stored entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene
{
    [Serializable]
    [DataContract]
    [Obfuscation(Exclude=true)]
    public class SceneExporterInfo
    {
        /// <summary>
        /// Serialized as a data member even though it is private and readonly; the public property
        /// below hands out this same instance.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId="4#", Justification="DataContracts need to be serializable and thus need a string here")]
        readonly Dictionary<string, IEnumerable<string>> fileTypeDescriptionToFilePatternListDictionary = new Dictionary<string, IEnumerable<string>>();

        /// <summary>
        /// Only these two values differ from what the field defaults would give; the export flags
        /// all start false.
        /// </summary>
        public SceneExporterInfo()
        {
            this.CoordinateSystemMatrix = Matrix34.Identity;
            this.DeleteTempTexturesAfterExport = false;
        }

        [DataMember]
        public bool ExportsGeometryData { get; set; }

        [DataMember]
        public bool ExportsMaterialData { get; set; }

        [DataMember]
        public bool ExportsTextureReferenceData { get; set; }

        [DataMember]
        public bool ExportsAnimationData { get; set; }

        [DataMember]
        public bool ExportsCameraData { get; set; }

        [DataMember]
        public bool ExportsLightingData { get; set; }

        [DataMember]
        public bool ExportsEnvironmentData { get; set; }

        [DataMember]
        public Matrix34 CoordinateSystemMatrix { get; set; }

        [DataMember]
        public bool DeleteTempTexturesAfterExport { get; set; }

        public void AddFileTypeDescriptionAndPatternSet(string description, string filePattern)
        {
            // Wraps the single pattern in a one-element array so both overloads share one storage
            // path.
            this.AddFileTypeDescriptionAndPatternSet(description, new[]{ filePattern });
        }

        public void AddFileTypeDescriptionAndPatternSet(string description, IEnumerable<string> filePatterns)
        {
            fileTypeDescriptionToFilePatternListDictionary.Add(description, new List<string> (filePatterns));
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers can add or remove entries
        /// directly, bypassing the list copy made by the add methods.
        /// </summary>
        public Dictionary<string, IEnumerable<string>> FileTypeDescriptionToFilePatternListDictionary
        {
            get { return fileTypeDescriptionToFilePatternListDictionary; }
        }
    }
}
