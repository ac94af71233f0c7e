/*
 * Contract for the renderer-side state of one decal: CreateData builds it from the decal model,
 * its material map data and an instance container and reports success, and the Update methods
 * later refresh placement, visibility, attachments, part transforms and UV projection.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
   [Obfuscation(Exclude = true)]
   public interface IDecalMapData : INodeMapData
   {
      bool CreateData(IDecalDataModel decal, IDecalMaterialMapData decalMaterialMapData, IBaseDataModel instanceContainer, ITransactionApi transactionApi);

      void UpdateDecal(ITransactionApi trans);
      void UpdateDecalLocation(ITransactionApi trans);
      void UpdateVisibility(ITransactionApi trans);
      void UpdateAttachments();
      void UpdatePartTransform(ITransactionApi trans, IPartInstanceDataModel part);
      void UpdateUVProjection(ITransactionApi trans);
      void UpdateDecalVisibility();

      IEnumerable<IPartInstanceDataModel> AllParts { get; }
      IDecalDataModel DecalDataModel { get; }
      string DecalName { get; }
      string InstanceName { get; }
   }
}
