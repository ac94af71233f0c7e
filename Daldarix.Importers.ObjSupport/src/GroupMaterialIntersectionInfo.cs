/*
 * An immutable key that pairs a group name with a material name. Equality and hashing cover both
 * strings, so two instances built from the same names compare and hash alike.
 */
namespace Daldarix.Importers.ObjSupport
{
    /// <summary>
    ///     Struct used for mapping meshes to materials
    /// </summary>
    internal class GroupMaterialIntersectionInfo
    {
        public readonly string GroupName;
        public readonly string MaterialName;

        public GroupMaterialIntersectionInfo(string groupName, string materialName)
        {
            GroupName = groupName;
            MaterialName = materialName;
        }

        public override bool Equals(object obj)
        {
            // An object of any other type, including null, is unequal. String Equals here is
            // ordinal, so case matters.
            if (!(obj is GroupMaterialIntersectionInfo))
                return false;

            var otherStructure = obj as GroupMaterialIntersectionInfo;
            if (!GroupName.Equals(otherStructure.GroupName))
                return false;

            if (!MaterialName.Equals(otherStructure.MaterialName))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Summing the hashes keeps equal pairs equal. A pair with the two names swapped hashes
            // the same but still compares unequal.
            return GroupName.GetHashCode() + MaterialName.GetHashCode();
        }
    }
}
