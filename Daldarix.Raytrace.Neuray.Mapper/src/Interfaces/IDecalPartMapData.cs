namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// The decal objects declared for one part that a decal is projected onto.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDecalPartMapData : INodeMapData
    {
        string InstanceName { get; }

        void CreateData(IDecalDataModel decal, IPartInstanceDataModel partInstanceDataModel, IDecalMaterialMapData decalMaterialMapData, string groupToJoin, ITransactionApi transactionApi);

        void JoinGroup(string transformGroupName, ITransactionApi trans);

        void RebuildInstance();

        void UpdateDecalLocation();

        void UpdateVisibility();
    }
}
