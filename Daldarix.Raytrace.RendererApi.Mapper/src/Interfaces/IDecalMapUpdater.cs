/*
 * Contract for an updater that is initialized with a decal model, its instance container and a
 * transaction, and rechecks projections after part deletions.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
   [Obfuscation(Exclude = true)]
   public interface IDecalMapUpdater : INodeMapUpdater
   {
      void Initialize(IDecalDataModel decalDataModel, IBaseDataModel instanceContainer, ITransactionApi transaction);
      void RecheckProjectionsDueToPartDeletions();
      IDecalDataModel DecalDataModel { get; }
   }
}
