/*
 * Creates a model instance data model whose only property set here is the name SwHelpers derives
 * from the given document.
 */
using Daldarix.Common.DataModel.DataModels;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildModelInstance
    {
        public IModelInstanceDataModel Build(ModelDoc2 modelDoc2)
        {
            var model = new ModelInstanceDataModel();

            model.Name = SwHelpers.GetModelName(modelDoc2);

            return model;
        }
    }
}
