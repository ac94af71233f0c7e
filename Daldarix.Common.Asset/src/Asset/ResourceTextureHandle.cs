/*
 * Identifies a texture as a named resource inside an assembly, optionally flagged as a cube
 * texture. The assembly field is NonSerialized, so binary serialization keeps only the resource
 * name and cube flag, and after deserializing Assembly is null until set again.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.Asset.Asset
{
	[Serializable]
    public class ResourceTextureHandle : TextureHandle
    {

		[NonSerialized]
		private        Assembly assembly         ;
        private        bool     isCubeTexture    = false;
		private        string   resourceName     = String.Empty;



		public ResourceTextureHandle ()
		{			
		}


		public ResourceTextureHandle ( Assembly assembly, string resourceName ) : this ()
		{			
			this.assembly     = assembly;
			this.resourceName = resourceName;

            // Restates the field's default of false, so this form never marks a cube texture.
            isCubeTexture = false;
		}

        public ResourceTextureHandle(Assembly assembly, string resourceName, bool isCubeTexture)
            : this()
        {
            this.assembly = assembly;
            this.resourceName = resourceName;

            this.isCubeTexture = isCubeTexture;
        }

		public Assembly Assembly
		{
			get
			{
				return assembly;
			}
			set
			{
				assembly = value;
			}
		}

		public string ResourceName
		{
			get
			{
				return resourceName;
			}
			set
			{
				resourceName = value;
			}
		}

        public bool IsCubeTexture
        {
            get
            {
                return isCubeTexture;
            }
            set
            {
                isCubeTexture = value;
            }
        }



		public override string ToString ()
		{
			// Only the resource name appears; the assembly and the cube flag are left out.
			return "Resource Image: " + resourceName;
		}


	}
}
