/*
 * Declares file-level material operations: applying an inventory material or a material package
 * file to a target model, importing a material file into an animation set, loading an MDL module,
 * linking an asset handle to a loaded module, and saving a material document file.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Raytrace;


namespace Daldarix.Common.DataModel.Asset
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IMaterialFileOperator
    {
        bool ApplyMaterial(IInventoryMaterialDataModel materialDataModel, IBaseDataModel targetDataModel);
        bool ApplyMaterialPackage(string materialPackagePath, IBaseDataModel targetDataModel, IAnimationSetDataModel animationSetDataModel);

        IInventoryMaterialDataModel ImportMaterial(string materialFilePath, IAnimationSetDataModel animationSetDataModel);

        IMdlModuleInfo LoadMdlModule(string materialFilePath, bool isAxf, string resourceSearchPath = null);

        void MapAssetToModule(IMdlModuleInfo module, Common.Asset.Asset.MdlFileHandle handle);

        void SaveMaterialDocumentFile(string materialPackagePath, IInventoryMaterialDataModel materialDataModel);
    }

}
