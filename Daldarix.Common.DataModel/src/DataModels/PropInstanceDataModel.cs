/*
 * Prop instance data model that adds no members to ModelInstanceDataModel; it only implements
 * IPropInstanceDataModel on top of it.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class PropInstanceDataModel : ModelInstanceDataModel, IPropInstanceDataModel
    {
        public PropInstanceDataModel()
        { }
    }
}
