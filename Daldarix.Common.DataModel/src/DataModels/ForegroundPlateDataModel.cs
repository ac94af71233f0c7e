/*
 * Holds a foreground plate: a texture, a two-component scale starting at (1, 1) and texture
 * operations. Every setter raises a change notification, even when the value is unchanged.
 * LinkReferences reports the texture when one is set, and Clone gives the copy cloned texture
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ForegroundPlateDataModel : BaseDataModel, IForegroundPlateDataModel
    {
        private IInventoryTextureDataModel texture;
        public IInventoryTextureDataModel Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                RaiseThisPropertyChanged("Texture");
            }
        }

        private Float2 frontplateScale = new Float2(1, 1);
        public Float2 FrontplateScale
        {
            get { return frontplateScale; }
            set
            {
                frontplateScale = value;
                RaiseThisPropertyChanged("FrontplateScale");
            }
        }

        private TextureOperations textureOperations = new TextureOperations();
        public TextureOperations TextureOperations
        {
            get { return textureOperations; }
            set
            {
                textureOperations = value;
                RaiseThisPropertyChanged("TextureOperations");
            }
        }

        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // Yields nothing when no texture is set, otherwise exactly one item, the texture.
                if (Texture == null) { yield break; }

                yield return Texture;
            }
        }

        /// <summary>
        /// After base.Clone, replaces the copy's texture operations with a clone of this
        /// instance's; when they are null, the copy keeps what base.Clone set.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            var fpDataModel = (ForegroundPlateDataModel)base.Clone(replaceGuid);

            if (textureOperations != null)
            {
                fpDataModel.textureOperations = (TextureOperations)textureOperations.Clone();
            }

            return fpDataModel;
        }
    }
}
