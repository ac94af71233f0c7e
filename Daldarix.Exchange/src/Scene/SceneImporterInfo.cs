using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// What an importer delivers and which files it reads. The flags all start false, so an
    /// importer states each kind of data it provides.
    /// </summary>
    [Serializable]
    [DataContract]
    [Obfuscation(Exclude=true)]
    public class SceneImporterInfo
    {
        [DataMember]
        readonly Dictionary<string, IEnumerable<string>> fileTypeDescriptionToFilePatternListDictionary = new Dictionary<string, IEnumerable<string>>();

        [DataMember]
        public bool ProvidesGeometryData { get; set; }

        [DataMember]
        public bool ProvidesTessellatableGeometryData { get; set; }

        [DataMember]
        public bool ProvidesInternalTessellation { get; set; }

        [DataMember]
        public bool ProvidesMaterialData { get; set; }

        [DataMember]
        public bool ProvidesTextureReferenceData { get; set; }

        [DataMember]
        public bool ProvidesAnimationData { get; set; }

        [DataMember]
        public bool ProvidesCameraData { get; set; }

        [DataMember]
        public bool ProvidesLightData { get; set; }

        [DataMember]
        public bool ProvidesEnvironmentData { get; set; }

        [DataMember]
        public bool ProvidesDecalData { get; set; }

        /// <summary>
        /// When false, only nodes with animated transforms get transform data of their own.
        /// </summary>
        [DataMember]
        public bool CreateAllTransformData { get; set; }

        /// <summary>
        /// Among importers that read the same file type, the highest priority is chosen. The
        /// default is 0.
        /// </summary>
        [DataMember]
        public int ImporterPriority { get; set; }

        public void AddFileTypeDescriptionAndPatternSet(string description, string filePattern)
        {
            this.AddFileTypeDescriptionAndPatternSet(description, new[]{ filePattern });
        }

        /// <summary>
        /// Throws on a description added twice. The patterns are copied, so later changes to the
        /// caller's sequence have no effect.
        /// </summary>
        public void AddFileTypeDescriptionAndPatternSet(string description, IEnumerable<string> filePatterns)
        {
            fileTypeDescriptionToFilePatternListDictionary.Add(description, new List<string>(filePatterns));
        }

        public Dictionary<string, IEnumerable<string>> FileTypeDescriptionToFilePatternListDictionary
        {
            get { return fileTypeDescriptionToFilePatternListDictionary; }
        }
    }
}
