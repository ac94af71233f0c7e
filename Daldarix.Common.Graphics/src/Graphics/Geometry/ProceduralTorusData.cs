/*
 * Holds the settings for a procedural torus: ring radius 1, tube radius 0.2, and an arc from
 * arcmin to arcmax that defaults to 0 to 2π, a full turn.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralTorusData : ProceduralMeshData
    {
        float radius = 1.0f;
        float tuberadius = 0.2f;
        float arcmin = 0.0f;
        float arcmax = (float)Math.PI * 2;

        public float Radius
        {
            get => radius;
            set => radius = value;
        }
        public float Tuberadius
        {
            get => tuberadius;
            set => tuberadius = value;
        }
        public float Arcmin
        {
            get => arcmin;
            set => arcmin = value;
        }
        public float Arcmax
        {
            get => arcmax;
            set => arcmax = value;
        }

        public ProceduralTorusData() { }
        /// <summary>
        /// Keeps the default full arc; only the four-argument constructor sets a partial one.
        /// </summary>
        public ProceduralTorusData(float radius, float tuberadius)
        {
            this.radius = radius;
            this.tuberadius = tuberadius;
        }
        public ProceduralTorusData(float radius, float tuberadius, float minarc, float maxarc)
        {
            this.radius = radius;
            this.tuberadius = tuberadius;
            arcmin = minarc;
            arcmax = maxarc;
        }
    }
}
