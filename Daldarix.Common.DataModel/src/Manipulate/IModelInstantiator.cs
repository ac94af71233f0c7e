/*
 * Declares creating a model instance from inventory parts with a matrix, mesh offset, name,
 * instance node type and parent data model.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.Manipulate
{
    [Obfuscation(Exclude = true)]
    public interface IModelInstantiator
    {
        IModelInstanceDataModel CreateModelForPartSet(IEnumerable<IInventoryPartDataModel> parts, Matrix34 matrix, Matrix34 meshOffset, string name, ModelInstanceTypes instanceNodeType, IBaseDataModel modelParent);
    }
}
