/*
 * Converts between a part instance's world matrix and the procedural texture-coordinate mapping
 * transform stored in an inventory part's mesh settings, and derives a unit-box transform from a
 * part's mesh bounds. The getter multiplies the channel's stored TexGenTransformInverse in front
 * of the mesh world matrix. The setter reverses that composition to turn a requested world-space
 * matrix back into a stored value, writing it through a cloned MeshSettings passed to the UI
 * changer. GetMappingTransform falls back to identity when the part, its settings or a procedural
 * channel is missing.
 */
namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    using System.Reflection;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Draw;
    using Interfaces;

    [Obfuscation(Exclude = true)]
    public class TextureCoordinateMappingTransformHelpers : ITextureCoordinateMappingTransformHelpers
    {
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IUiChanger uiChanger;

        public TextureCoordinateMappingTransformHelpers(IAnimationAssetAccessor animationAssetAccessor, IUiChanger uiChanger)
        {
            this.animationAssetAccessor = animationAssetAccessor;
            this.uiChanger = uiChanger;
        }

        public Matrix34 GetWorldSpaceTextureMappingProceduralMatrix(
            IPartInstanceDataModel partInstanceDataModel,
            IInventoryPartDataModel partNode,
            TextureCoordinateChannel mappingChannel)
        {
            var worldMatrix = partInstanceDataModel.GetMeshWorldMatrix();

            // The null test is on the instance's own inventory part, not on partNode; without one,
            // the mesh world matrix is returned with no mapping factor.
            if (partInstanceDataModel.InventoryPart == null)
            {
                return worldMatrix;
            }

            return GetMappingTransform(partNode, mappingChannel) * worldMatrix;
        }

        public void SetWorldSpaceTextureMappingProceduralMatrix(Matrix34 matrix, IPartInstanceDataModel partInstanceDataModel, IInventoryPartDataModel partNode, TextureCoordinateChannel mappingChannel)
        {
            var texCoordMappingSetInverse = GetWorldSpaceTextureMappingProceduralMatrix(partInstanceDataModel, partNode, mappingChannel);

            var meshTexture2TransformInverse = GetMappingTransform(partNode, mappingChannel);

            // Multiplying by the inverted stored value cancels the mapping factor and leaves the
            // mesh world matrix (stored⁻¹ × stored × world = world).
            var worldTransformToNewTextureTransform = meshTexture2TransformInverse.Invert() * texCoordMappingSetInverse;

            // The new stored value is chosen so that value × world equals the requested matrix.
            var newProceduralTransformInverse = matrix * worldTransformToNewTextureTransform.Invert();

            // The settings are cloned and the change goes through ChangeProperty instead of
            // altering the part's current MeshSettings in place.
            var clonedPartInstance = partNode.MeshSettings.Clone() as MeshSettings;
            var index = clonedPartInstance.TextureCoordinateMappingSet.GetChannelData(mappingChannel);
            var mappingChan = clonedPartInstance.TextureCoordinateMappingSet.GetChannel(index);
            var mappingChan2 = (TextureCoordinateMappingProcedural)mappingChan;
            mappingChan2.TexGenTransformInverse = newProceduralTransformInverse;
            uiChanger.ChangeProperty(partNode, "MeshSettings", clonedPartInstance);
        }

        private static Matrix34 GetMappingTransform(IInventoryPartDataModel partNode, TextureCoordinateChannel mappingChannel)
        {
            if (partNode == null || partNode.MeshSettings == null)
            {
                return Matrix34.Identity;
            }

            var index = partNode.MeshSettings.TextureCoordinateMappingSet.GetChannelData(mappingChannel);
            var mappingChan = partNode.MeshSettings.TextureCoordinateMappingSet.GetChannel(index);
            var baseCoord = mappingChan as TextureCoordinateMappingProcedural;

            if (baseCoord == null)
            {
                return Matrix34.Identity;
            }

            return baseCoord.TexGenTransformInverse;
        }

        public Matrix34 GetFitToPartTransform(IInventoryPartDataModel clonedPartNode)
        {
            var meshWrapper = this.animationAssetAccessor.GetAsset(clonedPartNode) as IMeshWrapper;
            if (meshWrapper == null)
            {
                // Assets that are not meshes give the identity transform.
                return Matrix34.Identity;
            }

            var axisAlignedBB = meshWrapper.BoundingBox;
            // The bounds grow by 0.001 before they are turned into a unit-box transform.
            axisAlignedBB.ExpandBy(0.001f);
            return axisAlignedBB.GetUnitBoxTransform();
        }
    }
}
