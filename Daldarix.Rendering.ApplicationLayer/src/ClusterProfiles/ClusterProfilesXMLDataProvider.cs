/*
 * Loads and saves the cluster profile list as one XML file named ClusterProfiles.xml in the user's
 * product data folder. It uses XmlSerializer over List of ClusterProfile in both directions. The
 * instance methods are bound to that fixed path, and the static ones accept any path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.ClusterProfiles
{
    [Obfuscation(Exclude = true)]
    public class ClusterProfilesXMLDataProvider
    {
        const string CLUSTER_PROFILES_FILE_NAME = "ClusterProfiles.xml";

        readonly string clusterProfilesXmlPath;

        public ClusterProfilesXMLDataProvider(IUserApplicationDataFolders userApplicationDataFolders)
        {
            clusterProfilesXmlPath = Path.Combine(userApplicationDataFolders.ProductFolder, CLUSTER_PROFILES_FILE_NAME);
        }

        public IEnumerable<ClusterProfile> GetClusterProfiles()
        {
            return GetClusterProfilesFrom(clusterProfilesXmlPath);
        }

        public static IEnumerable<ClusterProfile> GetClusterProfilesFrom(string filename)
        {
            try
            {
                // Any failure while loading yields an empty list, not an error. That includes a
                // missing file, malformed XML, or an exception thrown by a property setter such as
                // ProtectedPassword during deserialization.
                using (FileStream fs = File.OpenRead(filename))
                {
                    var xmlSerializer = new XmlSerializer(typeof(List<ClusterProfile>));
                    // A root that deserializes to null also becomes an empty list, so callers
                    // never get null.
                    return (xmlSerializer.Deserialize(fs) as List<ClusterProfile>) ?? new List<ClusterProfile>();
                }
            }
            catch (Exception)
            {
                // Just return without any user profiles
                return new List<ClusterProfile>();
            }
        }

        public void SaveClusterProfiles(IEnumerable<ClusterProfile> profiles)
        {
            SaveClusterProfilesTo(profiles, clusterProfilesXmlPath);
        }

        public static void SaveClusterProfilesTo(IEnumerable<ClusterProfile> profiles, string filename)
        {
            // Copied into a concrete List because the serializer is built for exactly that type.
            var list = new List<ClusterProfile>(profiles);
            // File.Create overwrites any existing file. Unlike loading, errors here reach the
            // caller.
            using (FileStream fs = File.Create(filename))
            {
                var xmlSerializer = new XmlSerializer(typeof(List<ClusterProfile>));
                xmlSerializer.Serialize(fs, list);
            }
        }
    }
}
