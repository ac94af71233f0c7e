using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using System;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Backplate model to render with.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class BackgroundPlateDataModel : BaseDataModel, IBackgroundPlateDataModel
    {
        private IInventoryTextureDataModel texture;

        /// <summary>
        /// The current projection texture inventory item.
        /// </summary>
        public IInventoryTextureDataModel Texture
        {
            get => this.texture;
            set
            {
                this.texture = value;
                this.RaiseThisPropertyChanged("Texture");
            }
        }

        /// <summary>
        /// Default scale is 1 on both axes.
        /// </summary>
        private Float2  backplateScale = new Float2(1.0f, 1.0f);

        /// <summary>
        /// The amplification factor for the backplate, works regardless whether 'Adjust to backplate width' is on or off.
        /// </summary>
        public Float2 BackplateScale
        {
            get => this.backplateScale;
            set
            {
                this.backplateScale = value;
                this.RaiseThisPropertyChanged("BackplateScale");
            }
        }

        /// <summary>
        /// Starts with a fresh operations object; the setter accepts null, which Clone tolerates.
        /// </summary>
        private TextureOperations textureOperations = new TextureOperations();

        /// <summary>
        /// The texture operations performed to get to the background, such as rotation, scaling, etc.
        /// </summary>
        public TextureOperations TextureOperations
        {
            get => this.textureOperations;
            set
            {
                this.textureOperations = value;
                this.RaiseThisPropertyChanged("TextureOperations");
            }
        }

        private bool fillBackground;

        /// <summary>
        /// Whether or not the plate has already been rendered using the filled style method.
        /// </summary>
        public bool FillBackground
        {
            get => this.fillBackground;
            set
            {
                this.fillBackground = value;
                this.RaiseThisPropertyChanged("FillBackground");
            }
        }

        private ICameraDataModel camera;

        /// <summary>
        /// The camera that the Background Plate is attached to.
        /// </summary>
        public ICameraDataModel Camera
        {
            get => this.camera;
            set
            {
                this.camera = value;
                this.RaiseThisPropertyChanged("Camera");
            }
        }

        private bool canBeLiveUpdated;

        /// <summary>
        /// Whether or not this background plate can be updated live with the current settings.
        /// </summary>
        public bool CanBeLiveUpdated
        {
            get => this.canBeLiveUpdated;
            set
            {
                this.canBeLiveUpdated = value;
                this.RaiseThisPropertyChanged("CanBeLiveUpdated");
            }
        }

        private bool _autoUpdate;
        public bool AutoUpdate
        {
            get => this._autoUpdate;
            set
            {
                this._autoUpdate = value;
                this.RaiseThisPropertyChanged("AutoUpdate");
            }
        }

        /// <summary>
        /// Texture comes before camera; unset references are left out.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                if (this.Texture != null)
                    yield return this.Texture;
                if (this.Camera != null)
                    yield return this.Camera;
            }
        }

        /// <summary>
        /// Only the texture operations get their own copy; texture and camera references are left
        /// as base.Clone produces them.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            BackgroundPlateDataModel ret = (BackgroundPlateDataModel)base.Clone(replaceGuid);
            if (this.textureOperations != null)
                ret.textureOperations = (TextureOperations)this.textureOperations.Clone();
            return ret;
        }
    }
}
