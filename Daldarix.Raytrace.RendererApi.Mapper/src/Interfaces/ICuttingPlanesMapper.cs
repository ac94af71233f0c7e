/*
 * Contract for mapping cutting planes into a named options object through a transaction, either
 * from the project's current model set or from a given one.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
   [Obfuscation(Exclude = true)]
   public interface ICuttingPlanesMapper : INodeMapper
   {
      void MapCurrentModelSet(string optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans);
      void MapModelSet(string optionsName, IModelSetDataModel modelSet, ITransactionApi trans);
   }
}
