/*
 * Declares routed commands for appearances and textures: importing, creating and loading
 * appearances, loading and removing per-channel texture maps, removing unused items and unifying
 * identical ones, refreshing textures from disk, adding appearances to multi-layer or decal
 * appearances, applying them to a selection and exporting them. Because the fields are static
 * readonly, each command is a single shared instance that every referencing element uses. A
 * CommandBinding selects a command by its object reference, not by its name string.
 */
using System.Reflection;
using System.Windows.Input;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// RoutedUICommands class that exposes routed commands that are handled in the commandhandlers already.
    /// This way we can use this ui command in XAML
    /// </summary>
    [Obfuscation(Exclude=true)]
    public static class MaterialCommands
    {
        /// <summary>
        /// Labels come from two resource classes, CommonResource for these first two commands and
        /// UICommandResource for the localized ones below. Each label is read once, during static
        /// initialization.
        /// </summary>
        public static readonly RoutedCommand ImportAppearance = new RoutedUICommand(CommonResource.C_Import_Appearance, "ImportAppearance", typeof (MaterialCommands));
        public static readonly RoutedCommand NewAppearance = new RoutedUICommand(CommonResource.C_New_Appearance, "NewAppearance", typeof (MaterialCommands));
        public static readonly RoutedCommand Load = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Appearance_Command, "Load", typeof (MaterialCommands));
        /// <summary>
        /// LoadAnyTexture and SelectTextureBank pass a literal as their text. Their label is the
        /// same in every UI culture and equals the command name.
        /// </summary>
        public static readonly RoutedCommand LoadAnyTexture = new RoutedUICommand("LoadAnyTexture", "LoadAnyTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand SelectTextureBank = new RoutedUICommand("SelectTextureBank", "SelectTextureBank", typeof (MaterialCommands));
        public static readonly RoutedCommand LoadTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Texture_Command, "LoadAnyTexture", typeof (MaterialCommands));
        /// <summary>
        /// Each texture channel (color, specular, bump, transparency, anisotropic) has its own load
        /// command and its own remove command. The channel is therefore identified by which command
        /// object is raised.
        /// </summary>
        public static readonly RoutedCommand LoadColorTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Color_Texture_Command, "LoadColorTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand LoadSpecularTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Specular_Texture_Command, "LoadSpecularTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand LoadBumpTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Bump_Texture_Command, "LoadBumpTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand LoadTransparencyTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Transparency_Texture_Command, "LoadTransparencyTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand LoadAnisotropicTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Load_Anisotropic_Texture_Command, "LoadAnisotropicTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand RemoveColorTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Remove_Color_Texture_Command, "RemoveColorTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand RemoveSpecularTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Remove_Specular_Texture_Command, "RemoveSpecularTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand RemoveBumpTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Remove_Bump_Texture_Command, "RemoveBumpTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand RemoveTransparencyTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Remove_Transparency_Texture_Command, "RemoveTransparencyTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand RemoveAnisotropicTexture = new RoutedUICommand(UICommandResource.MaterialCommands_Remove_Anisotropic_Texture_Command, "RemoveAnisotropicTexture", typeof (MaterialCommands));
        // pbr
        public static readonly RoutedCommand RemoveMetallicTexture = new RoutedUICommand("RemoveMetallicTexture", "RemoveMetallicTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand RemoveRoughnessTexture = new RoutedUICommand("RemoveRoughnessTexture", "RemoveRoughnessTexture", typeof (MaterialCommands));

        /// <summary>
        /// RemoveAnyTexture likewise uses its own name as a literal label.
        /// </summary>
        public static readonly RoutedCommand RemoveAnyTexture = new RoutedUICommand("RemoveAnyTexture", "RemoveAnyTexture", typeof (MaterialCommands));
        public static readonly RoutedCommand DeleteAllUnusedMaterialsAndTextures = new RoutedUICommand(UICommandResource.MaterialCommands_Delete_All_Unused_Appearances_Command, "RemoveAllUnusedMaterials", typeof (MaterialCommands));
        public static readonly RoutedCommand UnifyIdenticalTextures = new RoutedUICommand(UICommandResource.MaterialCommands_Unify_Identical_Textures_Command, "UnifyIdenticalTextures", typeof (MaterialCommands));
        public static readonly RoutedCommand UnifyIdenticalMaterials = new RoutedUICommand(UICommandResource.MaterialCommands_Unify_Identical_Appearances_Command, "UnifyIdenticalMaterials", typeof (MaterialCommands));
        /// <summary>
        /// Three refresh scopes are declared: all textures, the textures of one material, and a
        /// single texture image.
        /// </summary>
        public static readonly RoutedCommand RefreshAllTexturesFromDisk = new RoutedUICommand(UICommandResource.MaterialCommands_Refresh_All_Textures_Command, "RefreshAllTexturesFromDisk", typeof (MaterialCommands));
        public static readonly RoutedCommand RefreshMaterialTexturesFromDisk = new RoutedUICommand(UICommandResource.MaterialCommands_Refresh_Textures_Command, "RefreshMaterialTexturesFromDisk", typeof (MaterialCommands));
        public static readonly RoutedCommand RefreshTextureImageFromDisk = new RoutedUICommand(UICommandResource.MaterialCommands_Refresh_Texture_Image_Command, "RefreshTextureImageFromDisk", typeof (MaterialCommands));

        /// <summary>
        /// These commands carry nothing beyond text, name and owner. The appearance and its
        /// destination reach the handler through the routed command's target and CommandParameter.
        /// </summary>
        public static readonly RoutedCommand SelectMaterialToAddToMultiLayerMaterial = new RoutedUICommand(UICommandResource.MaterialCommands_Select_Appearance_to_Add_to_MultiLayer_Appearance_Command, "SelectMaterialToAddToMultiLayerMaterial", typeof (MaterialCommands));
        public static readonly RoutedCommand SelectMaterialToAddToDecal = new RoutedUICommand(UICommandResource.MaterialCommands_Select_Appearance_to_Add_to_Decal_Command, "SelectMaterialToAddToDecal", typeof (MaterialCommands));
        /// <summary>
        /// Applying an existing appearance and creating a new one to apply are separate commands,
        /// so each gets its own CanExecute query through its own CommandBinding.
        /// </summary>
        public static readonly RoutedCommand ApplyMaterialToSelection = new RoutedUICommand(UICommandResource.MaterialCommands_Apply_Appearance_to_Selection_Command, "ApplyMaterialToSelection", typeof (MaterialCommands));
        public static readonly RoutedCommand CreateNewAndApplyMaterialToSelection = new RoutedUICommand(UICommandResource.MaterialCommands_Create_New_and_Apply_to_Selection_Command, "CreateNewAndApplyMaterialToSelection", typeof (MaterialCommands));
        /// <summary>
        /// SaveToFile and SaveToFolder take the export resource texts as labels. The names used in
        /// code therefore differ from the wording the user sees.
        /// </summary>
        public static readonly RoutedCommand SaveToFile = new RoutedUICommand(UICommandResource.MaterialCommands_Export_To_File_Command, "SaveToFile", typeof (MaterialCommands));
        public static readonly RoutedCommand SaveToFolder = new RoutedUICommand(UICommandResource.MaterialCommands_Export_To_Folder_Command, "SaveToFolder", typeof (MaterialCommands));

    }
}
