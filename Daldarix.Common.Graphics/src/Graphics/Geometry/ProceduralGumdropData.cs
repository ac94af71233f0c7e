/*
 * Holds the settings for a procedural gumdrop: radius, image height, a surface-inversion flag and
 * an arc range. The defaults are radius 50, image height 2, inverted surface and an arc begin and
 * end of 0.5. Only the ArcBegin and ArcEnd setters keep begin no greater than end.
 */
using System;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralGumdropData : ProceduralMeshData
    {
        #region Private Data
        private float radius = 50.0f;
        private float imageheight = 2.0f;
        private bool invertsurface = true;

        private float arcBegin = 0.5f;
        private float arcEnd = 0.5f;
        #endregion
        
        #region Construction and Destruction

        public ProceduralGumdropData() : base() { }

        public ProceduralGumdropData(float imghgt)
        {
            imageheight = imghgt;
        }

        public ProceduralGumdropData(float imghgt, float rd)
        {
            imageheight = imghgt;
            radius = rd;
        }

        /// <summary>
        /// One split value sets both arc ends, for example 0.3 gives begin 0.3 and end 0.3.
        /// </summary>
        public ProceduralGumdropData(float imghgt, float rd, float arcsplit)
        {
            imageheight = imghgt;
            radius = rd;
            arcBegin = arcsplit;
            arcEnd = arcsplit;
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the property clamping, so arguments such as 0.8
        /// and 0.2 are stored with begin above end.
        /// </summary>
        public ProceduralGumdropData(float imghgt, float rd, float arcbegin, float arcend)
        {
            imageheight = imghgt;
            radius = rd;
            this.arcBegin = arcbegin;
            this.arcEnd = arcend;
        }

        public ProceduralGumdropData(float imghgt, float rd, float arcbegin, float arcend, bool invert)
        {
            imageheight = imghgt;
            radius = rd;
            this.arcBegin = arcbegin;
            this.arcEnd = arcend;
            invertsurface = invert;
        }

        #endregion

        #region Public Members

        public float Radius { get => radius; set => radius = value; }
        
        public float Imageheight { get => imageheight; set => imageheight = value; }

        public bool InvertSurface { get => invertsurface; set => invertsurface = value; }
        
        /// <summary>
        /// Raising the begin pushes the end up with it. For example, with both at 0.5, setting
        /// ArcBegin to 0.7 also sets arcEnd to 0.7.
        /// </summary>
        public float ArcBegin
        {
            get => arcBegin;
            set
            {
                arcBegin = value;
                if (arcBegin > arcEnd)
                {
                    arcEnd = arcBegin;
                }
            }
        }

        /// <summary>
        /// Lowering the end pulls the begin down with it. For example, with begin 0.7, setting
        /// ArcEnd to 0.3 also sets arcBegin to 0.3.
        /// </summary>
        public float ArcEnd
        {
            get => arcEnd;
            set
            {
                arcEnd = value;
                if (arcBegin > arcEnd)
                {
                    arcBegin = arcEnd;
                }
            }
        }
        #endregion
    }
}
