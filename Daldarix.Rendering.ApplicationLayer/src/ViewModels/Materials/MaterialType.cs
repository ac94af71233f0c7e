/*
 * Describes one selectable material kind by name and Type, with optional hooks to validate an
 * existing material data model and to initialize a new UserMaterial's parameters.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using System;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    [Obfuscation(Exclude = true)]
    public class MaterialType
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool IsSupported { get; set; }

        public MaterialType()
        {
            IsSupported = true;
        }

        public Predicate<IInventoryMaterialDataModel> ParamCheck { get; set; }
        public Action<UserMaterial> ParamInit { get; set; }

        public bool ParamsAreValid(IInventoryMaterialDataModel dataModel)
        {
            // A missing ParamCheck counts as valid, so any data model passes.
            return ParamCheck == null || ParamCheck(dataModel);
        }
    }
}
