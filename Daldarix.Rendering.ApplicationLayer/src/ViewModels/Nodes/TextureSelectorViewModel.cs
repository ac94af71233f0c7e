/*
 * Backs a control that lets the user assign one inventory texture to a map slot (color, specular,
 * metallic, roughness, bump, transparency or anisotropic), either on a single material or on a
 * multi-material selection. The constructor chosen decides the target: one of the two target
 * fields is set and the other stays null, and every availability property and command branches on
 * that. Single-material edits go through the changer by property name and then call
 * EnsureRelevantPartsAreAtLeastBoxMapped on the material. Multi-material edits are delegated to
 * the multi view model. Each command closes the control afterwards.
 */
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    /// <summary>
    /// ViewModel to choose how a texture is used by a material or a set of materials.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TextureSelectorViewModel : BaseViewModel
    {
        #region Fields
        
        /// <summary>
        /// Set only by the first constructor; null when the view model targets a multi-material
        /// selection.
        /// </summary>
        private readonly MaterialViewModel material;
        /// <summary>
        /// Set only by the second constructor; null when a single material is the target.
        /// </summary>
        private readonly MultiMaterialViewModel multiMaterial;
        /// <summary>
        /// The inventory texture that every command assigns; it is the same object for all slots.
        /// </summary>
        private readonly IInventoryTextureDataModel texture;
        /// <summary>
        /// All single-material property writes, and the bump flag on the texture, go through this
        /// changer rather than direct assignment.
        /// </summary>
        private readonly IUiChanger changer;
        
        /// <summary>
        /// Show or hide the control
        /// </summary>
        private bool isOpen = true;

        /// <summary>
        /// Command fields start null and are filled on first read of the matching property, so each
        /// command instance is created once and then reused.
        /// </summary>
        private RelayCommand useAsColorTextureCommand;
        private RelayCommand useAsSpecularTextureCommand;
        private RelayCommand useAsMetallicTextureCommand;
        private RelayCommand useAsRoughnessTextureCommand;
        private RelayCommand useAsBumpTextureCommand;
        private RelayCommand useAsTransparencyTextureCommand;
        private RelayCommand useAsAnisotropicTextureCommand;
        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureSelectorViewModel"/> class.
        /// </summary>
        public TextureSelectorViewModel(MaterialViewModel material, IInventoryTextureDataModel texture, IUiChanger changer)
        {
            // Single-material mode: multiMaterial stays null, so every property and command takes
            // the material branch.
            this.material = material;
            this.texture = texture;
            this.changer = changer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureSelectorViewModel"/> class.
        /// </summary>
        public TextureSelectorViewModel(MultiMaterialViewModel multiMaterial, IInventoryTextureDataModel texture, IUiChanger changer)
        {
            // Multi-material mode: material stays null and the Material property returns null.
            this.multiMaterial = multiMaterial;
            this.texture = texture;
            this.changer = changer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes only the single-material target; it is null in multi-material mode, which the
        /// availability properties below use to pick their branch.
        /// </summary>
        public MaterialViewModel Material
        {
            get { return this.material; }
        }

        /// <summary>
        /// Show or hide the control
        /// </summary>
        public bool IsOpen
        {
            get { return this.isOpen; }
            set
            {
                // Raises PropertyChanged only on a real change, so closing a control that is
                // already closed sends no notification.
                if (this.isOpen != value)
                {
                    this.isOpen = value;
                    // The name is passed as a string, so renaming the property requires updating
                    // it here.
                    this.RaiseThisPropertyChanged("IsOpen");
                }
            }
        }

        public bool CanUseDiffuseMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseDiffuseMap;
                }

                // Multi mode defers to the multi view model's CanOneUseDiffuseMap; with neither
                // target set, the result is false.
                return this.multiMaterial != null && this.multiMaterial.CanOneUseDiffuseMap;
            }
        }

        public bool CanUseSpecularMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseSpecularMap;
                }

                return this.multiMaterial != null && this.multiMaterial.CanOneUseSpecularMap;
            }
        }

        public bool CanUseMetallicMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseMetallicMap;
                }

                // Unlike most of the other maps, the multi-material case here reads
                // CanAllUseMetallicMap rather than a CanOne flag.
                return this.multiMaterial != null && this.multiMaterial.CanAllUseMetallicMap;
            }
        }

        public bool CanUseRoughnessMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseMetallicMap;
                }

                return this.multiMaterial != null && this.multiMaterial.CanAllUseMetallicMap;
            }
        }

        public bool CanUseTransparencyMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseTransparencyMap;
                }

                // Transparency, bump and anisotropic follow the same pattern as diffuse, deferring
                // to the selection's CanOne flag in multi mode.
                return this.multiMaterial != null && this.multiMaterial.CanOneUseTransparencyMap;
            }
        }

        public bool CanUseBumpMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseBumpMap;
                }

                return this.multiMaterial != null && this.multiMaterial.CanOneUseBumpMap;
            }
        }

        public bool CanUseAnisotropicMap
        {
            get
            {
                if (this.Material != null)
                {
                    return this.Material.CanUseAnisotropicMap;
                }

                return multiMaterial != null && this.multiMaterial.CanOneUseAnisotropicMap;
            }
        }

        /// <summary>
        /// True in multi-material mode, and for a single material only when it cannot use an
        /// anisotropic map.
        /// </summary>
        public bool ShowTransparencyMapButton => this.Material == null || !CanUseAnisotropicMap;

        #endregion


        #region Commands

        public ICommand UseAsColorTextureCommand
        {
            get
            {
                // The ?? with assignment creates the command on first access and returns the
                // cached instance afterwards; the lambda ignores its parameter.
                return this.useAsColorTextureCommand ?? (
                    this.useAsColorTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                // Checks the field, not the property; since the constructors set
                                // only one target, exactly one branch can apply.
                                if (this.material != null)
                                {
                                    // The slot is named by string, so the compiler does not check
                                    // it against the data model.
                                    this.changer.ChangeProperty(this.material.DataModel, "DiffuseMap", this.texture);
                                    // EnsureRelevantPartsAreAtLeastBoxMapped runs only on the
                                    // single-material path and only after the new map is assigned.
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    // The multi view model handles the assignment; this path makes
                                    // no EnsureRelevantPartsAreAtLeastBoxMapped call here.
                                    this.multiMaterial.SetDiffuseTextureNode(this.texture);
                                }
                                
                                // Closing runs even when neither target is set, so the command
                                // always dismisses the control.
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }

        public ICommand UseAsSpecularTextureCommand
        {
            get
            {
                return this.useAsSpecularTextureCommand ?? (
                    this.useAsSpecularTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                if (this.material != null)
                                {
                                    // Writes the SpecularMap slot; apart from the slot name and
                                    // the multi method, this command matches the color command
                                    // step for step.
                                    this.changer.ChangeProperty(this.material.DataModel, "SpecularMap", this.texture);
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    this.multiMaterial.SetSpecularTextureNode(this.texture);
                                }
                                
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }

        public ICommand UseAsMetallicTextureCommand
        {
            get
            {
                return this.useAsMetallicTextureCommand ?? (
                    this.useAsMetallicTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                if (this.material != null)
                                {
                                    // Trace for one material: the changer sets MetallicMap on its
                                    // data model, the material runs
                                    // EnsureRelevantPartsAreAtLeastBoxMapped, then IsOpen becomes
                                    // false and one IsOpen change is raised if it was true.
                                    this.changer.ChangeProperty(this.material.DataModel, "MetallicMap", this.texture);
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    this.multiMaterial.SetMetallicTextureNode(this.texture);
                                }
                                
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }

        public ICommand UseAsRoughnessTextureCommand
        {
            get
            {
                return this.useAsRoughnessTextureCommand ?? (
                    this.useAsRoughnessTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                if (this.material != null)
                                {
                                    // Writes RoughnessMap, and the multi path calls
                                    // SetRoughnessTextureNode; these two names are the only
                                    // difference from the metallic command.
                                    this.changer.ChangeProperty(this.material.DataModel, "RoughnessMap", this.texture);
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    this.multiMaterial.SetRoughnessTextureNode(this.texture);
                                }
                                
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }

        public ICommand UseAsBumpTextureCommand
        {
            get
            {
                return this.useAsBumpTextureCommand ?? (
                    this.useAsBumpTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                // The texture is flagged as a bump map before any target check, so
                                // the flag is set even if neither target exists, and it goes
                                // through the changer like the material edit.
                                this.changer.ChangeProperty(this.texture, "BumpMapTexture", true);

                                if (this.material != null)
                                {
                                    // After the texture is flagged, the material's BumpMap slot is
                                    // pointed at it.
                                    this.changer.ChangeProperty(this.material.DataModel, "BumpMap", this.texture);
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    // In multi mode, the bump flag has already been set on the
                                    // texture before the selection is updated.
                                    this.multiMaterial.SetBumpTextureNode(this.texture);
                                }
                                
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }

        public ICommand UseAsTransparencyTextureCommand
        {
            get
            {
                return this.useAsTransparencyTextureCommand ?? (
                    this.useAsTransparencyTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                if (this.material != null)
                                {
                                    // Unlike the bump command, nothing is set on the texture
                                    // itself; only the material slot changes.
                                    this.changer.ChangeProperty(this.material.DataModel, "TransparencyMap", this.texture);
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    this.multiMaterial.SetTransparencyTextureNode(this.texture);
                                }
                                
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }

        public ICommand UseAsAnisotropicTextureCommand
        {
            get
            {
                return this.useAsAnisotropicTextureCommand ?? (
                    this.useAsAnisotropicTextureCommand = new RelayCommand(
                        (a) =>
                            {
                                if (this.material != null)
                                {
                                    // Writes AnisotropicMap; as with every command, the control
                                    // closes afterwards even when neither target is set.
                                    this.changer.ChangeProperty(this.material.DataModel, "AnisotropicMap", this.texture);
                                    this.material.EnsureRelevantPartsAreAtLeastBoxMapped();
                                }
                                else if (this.multiMaterial != null)
                                {
                                    this.multiMaterial.SetAnisotropicTextureNode(this.texture);
                                }
                                
                                this.IsOpen = false;
                            }
                    )
                );
            }
        }
        #endregion
    }
}
