/*
 * Declares a service that exposes a settable string-keyed dictionary of inventory material data
 * models and a parameterless Process method.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IDistillationManager
    {
        void Process();
        Dictionary<string, IInventoryMaterialDataModel> MatsDistillQueue { get; set; }
    }
}
