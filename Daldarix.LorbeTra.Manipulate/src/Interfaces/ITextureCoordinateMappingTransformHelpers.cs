/*
 * Declares helpers that read and write a world-space procedural texture mapping matrix. The matrix
 * applies to one texture coordinate channel of a part instance and its inventory part. A
 * fit-to-part transform is computed from an inventory part alone.
 */
#region

using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Draw;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface ITextureCoordinateMappingTransformHelpers
    {
        Matrix34 GetWorldSpaceTextureMappingProceduralMatrix(IPartInstanceDataModel partInstanceDataModel,
                                                             IInventoryPartDataModel part,
                                                             TextureCoordinateChannel mappingChannel);

        /// <summary>
        /// Mirrors the getter's parameter list, with the Matrix34 to store placed first.
        /// </summary>
        void SetWorldSpaceTextureMappingProceduralMatrix(Matrix34 matrix,
                                                         IPartInstanceDataModel partInstanceDataModel,
                                                         IInventoryPartDataModel part,
                                                         TextureCoordinateChannel mappingChannel);

        Matrix34 GetFitToPartTransform(IInventoryPartDataModel clonedPart);
    }
}
