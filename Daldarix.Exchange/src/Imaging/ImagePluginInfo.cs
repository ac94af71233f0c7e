/*
 * Describes one image plug-in: whether it can load and save, and for each direction a map from a
 * file-type description to its file patterns. The plug-in's code fills the maps through the Add
 * methods after construction. The single-pattern overloads wrap the pattern in a one-element array
 * and pass it on to the sequence overloads. Both maps are handed out by reference through the two
 * dictionary properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Exchange.Imaging
{
    /// <summary>
    /// What an image plug-in can do and which files it reads and writes.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ImagePluginInfo
    {
        /// <summary>
        /// Keyed by description, and each value is a List copied from the caller's patterns when it
        /// was added.
        /// </summary>
        readonly Dictionary<string, IEnumerable<string>> loadFileTypeDescriptionToFilePatternListDictionary = new Dictionary<string, IEnumerable<string>>();
        readonly Dictionary<string, IEnumerable<string>> saveFileTypeDescriptionToFilePatternListDictionary = new Dictionary<string, IEnumerable<string>>();

        /// <summary>
        /// The capability flags are fixed here, since the setters are private and no other member
        /// assigns them.
        /// </summary>
        public ImagePluginInfo(bool loadCapable, bool saveCapable)
        {
            this.SupportsLoad = loadCapable;
            this.SupportsSave = saveCapable;
        }

        public bool SupportsLoad { get; private set; }

        public bool SupportsSave { get; private set; }

        public void AddLoadFileTypeDescriptionAndPatternSet(string description, string filePattern)
        {
            this.AddLoadFileTypeDescriptionAndPatternSet(description, new[] { filePattern });
        }

        /// <summary>
        /// Throws on a description added twice. The patterns are copied, so later changes to the
        /// caller's sequence have no effect.
        /// </summary>
        public void AddLoadFileTypeDescriptionAndPatternSet(string description, IEnumerable<string> filePatterns)
        {
            loadFileTypeDescriptionToFilePatternListDictionary.Add(description, new List<string>(filePatterns));
        }

        public void AddSaveFileTypeDescriptionAndPatternSet(string description, string filePattern)
        {
            this.AddSaveFileTypeDescriptionAndPatternSet(description, new[] { filePattern });
        }

        /// <summary>
        /// Follows the same rules as the load overload: a repeated description throws, and the
        /// patterns are copied.
        /// </summary>
        public void AddSaveFileTypeDescriptionAndPatternSet(string description, IEnumerable<string> filePatterns)
        {
            saveFileTypeDescriptionToFilePatternListDictionary.Add(description, new List<string>(filePatterns));
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so entries added through it skip the copying
        /// done by the Add methods.
        /// </summary>
        public Dictionary<string, IEnumerable<string>> LoadFileTypeDescriptionToFilePatternListDictionary
        {
            get { return loadFileTypeDescriptionToFilePatternListDictionary; }
        }

        public Dictionary<string, IEnumerable<string>> SaveFileTypeDescriptionToFilePatternListDictionary
        {
            get { return saveFileTypeDescriptionToFilePatternListDictionary; }
        }
    }
}
