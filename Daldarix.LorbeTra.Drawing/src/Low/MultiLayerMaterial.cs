/*
 * Represents a material made of layers kept in four separately settable lists: materials, texture
 * sets, blend operations and destination blends. Of these lists the class itself reads only the
 * first material, for its primary colour. Its other overrides return fixed answers, claiming
 * diffuse, specular and bump maps but no transparency or anisotropic maps while still reporting
 * itself as transparent.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.LorbeTra.Drawing.Low
{

    [Obfuscation(Exclude = true)]
    public class MultiLayerMaterial : UserMaterial
    {
        /// <summary>
        /// The lists start empty, but the setters accept any list, including null, which
        /// GetPrimaryColoring checks for.
        /// </summary>
        private List<UserMaterial> materialSequence = new List<UserMaterial>();
        private List<TextureUsageSet> textureSequence = new List<TextureUsageSet>();
        private List<BlendOperation> blendSequence = new List<BlendOperation>();
        private List<Blend> destinationBlend = new List<Blend>();

        public List<UserMaterial> MaterialSequence
        {
            get { return materialSequence; }
            set { materialSequence = value; }
        }
        public List<TextureUsageSet> TextureSequence
        {
            get { return textureSequence; }
            set { textureSequence = value; }
        }
        public List<BlendOperation> BlendSequence
        {
            get { return blendSequence; }
            set { blendSequence = value; }
        }
        public List<Blend> DestinationBlend
        {
            get { return destinationBlend; }
            set { destinationBlend = value; }
        }

         #region IMaterial Members

        public override string MaterialType
        {
            get { return "Multi Layer"; }
        }

        public override bool CanUseDiffuseSurfaceMap()
        {
            return true;
        }

        public override bool CanUseSpecularSurfaceMap()
        {
            return true;
        }

        public override bool CanUseBumpMap()
        {
            return true;
        }

        public override bool CanUseTransparencyMap()
        {
            return false;
        }

        public override bool CanUseAnisotropicMap()
        {
            return false;
        }


        /// <summary>
        /// Builds a default MaterialDescription without looking at any layer.
        /// </summary>
        public override MaterialDescription GenerateMaterialHash()
        {
            MaterialDescription result = new MaterialDescription();

            return result;
        }


        /// <summary>
        /// Delegates to the first layer and falls back to black when the list is null or empty.
        /// </summary>
        public override Color4F GetPrimaryColoring()
        {
            if (materialSequence != null && materialSequence.Count > 0)
                return materialSequence[0].GetPrimaryColoring();
            return Color4F.Black;
        }

        /// <summary>
        /// A fixed roughness, independent of the layers.
        /// </summary>
        public override float GetIBLSpecularRoughness()
        {
            return 0.01f;
        }

        public override bool IsTransparent()
        {
            return true;
        }

        /// <summary>
        /// Leaves drawState unchanged.
        /// </summary>
        public override void ModifyDrawState(DrawState drawState)
        {
        }
        #endregion
    }
}
