/*
 * Identifies a face by its Face2 object together with a name, so equal pairs collapse to one key
 * in the decal dictionaries and hash sets.
 */
using Daldarix.Exchange.Scene.Types;
using SolidWorks.Interop.sldworks;
using System;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class FaceInstance
    {
        public Face2 Face { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as FaceInstance;
            return other != null && Equals(Face, other.Face) && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                const int HashingBase = 17;
                const int HashingMultiplier = 23;
                // Computes (17*23 + face hash)*23 + name hash, wrapping on overflow, with a null
                // face or name counted as 0.
                return (HashingBase * HashingMultiplier + (Face?.GetHashCode() ?? 0)) * HashingMultiplier + (Name?.GetHashCode() ?? 0);
            }
        }
    }
}
