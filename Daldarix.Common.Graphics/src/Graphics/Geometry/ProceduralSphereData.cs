/*
 * Holds the settings for a procedural sphere: a radius that defaults to 1, an inverted flag, and a
 * texture height that defaults to 0. Equality compares the values of those three fields.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralSphereData : ProceduralMeshData
    {
        float radius = 1;
        bool invertedsphere = false;
        float textureHeight = 0;

        public float Radius
        {
            get => radius;
            set => radius = value;
        }
        public bool Invertedsphere
        {
            get => invertedsphere;
            set => invertedsphere = value;
        }
        public float TextureHeight
        {
            get => textureHeight;
            set => textureHeight = value;
        }

        public ProceduralSphereData() { }
        public ProceduralSphereData(float rad) => radius = rad;
        public ProceduralSphereData(float rad, bool inverted)
        {
            radius = rad;
            invertedsphere = inverted;
        }
        public ProceduralSphereData(float rad, bool inverted, float imgheight)
        {
            radius = rad;
            invertedsphere = inverted;
            textureHeight = imgheight;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a ProceduralSphereData, including null, compares unequal.
            var other = obj as ProceduralSphereData;
            if (other == null)
                return false;

            // Equality ignores the inherited Transform, so spheres that differ only in placement
            // compare equal; the floats are compared exactly, with no tolerance.
            if (radius != other.radius)
                return false;

            if (invertedsphere != other.invertedsphere)
                return false;

            if (textureHeight != other.textureHeight)
                return false;

            return true;
        }
        /// <summary>
        /// XOR of the three field hashes, so any two objects that Equals treats as equal produce
        /// the same hash.
        /// </summary>
        public override int GetHashCode() => radius.GetHashCode() ^ invertedsphere.GetHashCode() ^ textureHeight.GetHashCode();
    }
}
