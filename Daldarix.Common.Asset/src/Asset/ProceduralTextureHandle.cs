/*
 * Extends a texture handle with a procedural texture type and its data, both held as plain
 * settable properties. The two-argument constructor chains to the parameterless one, then assigns
 * both values through the property setters.
 */
using System;

using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.Asset.Asset
{
	[Serializable]
	public class ProceduralTextureHandle : TextureHandle
	{
        private ProceduralTextureType proceduralTextureType;
        private ProceduralTextureData proceduralTextureData;



		public ProceduralTextureHandle () : base ()
		{
		}


		public ProceduralTextureHandle ( ProceduralTextureType t, ProceduralTextureData d ) : this ()
		{
            ProceduralTextureType = t;
            ProceduralTextureData = d ;
		}


        public ProceduralTextureType ProceduralTextureType
        {
            get
            {
                return proceduralTextureType;
            }
            set
            {
                proceduralTextureType = value;
            }
        }


        public ProceduralTextureData ProceduralTextureData
        {
            get
            {
                return proceduralTextureData;
            }
            set
            {
                proceduralTextureData = value;
            }
        }



		public override string ToString ()
		{
            // Gives the type name, plus the data's Res in parentheses when data is set, so Res
            // printing as 256 adds " ( 256 )"; with null data only the type name appears.
            return ProceduralTextureType.ToString() + ( ProceduralTextureData != null ? " ( " + ProceduralTextureData.Res.ToString() + " )" : "" );
		}


	}
}
