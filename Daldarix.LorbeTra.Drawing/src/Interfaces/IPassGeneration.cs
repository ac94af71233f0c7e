/*
 * Builds pass sequences for a frame: the normal frame, support passes, picking frames for objects,
 * faces, positions and normals, and baking frames that render the geometry or vertices of one
 * part. Each method takes the frame context first and returns an IPassSequence, the type
 * IPassSequenceDrawer runs.
 */
using System;
using System.Collections.Generic;

using System.Windows.Threading;

using System.Windows.Media;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPassGeneration
    {
        IPassSequence PassGenerateFrame(BaseFrameContext frame);

        /// <summary>
        /// The object, face, position and normal picks each work at one mouse point, while the
        /// Range variants take a min and a max corner instead.
        /// </summary>
        IPassSequence PrePickFrameObject(BaseFrameContext frame, Point mousePosition, PickTarget pickTarget, List<IPickable> ignoreNodes);

        IPassSequence PrePickFrameFace(BaseFrameContext frame, Point mousePosition, PickTarget pickTarget, IPartInstanceDataModel part, List<IPickable> ignoreNodes);

        IPassSequence PrePickFramePosition(BaseFrameContext frame, Point mousePosition, List<IPickable> ignoreNodes);

        IPassSequence PrePickFrameNormal(BaseFrameContext frame, Point mousePosition, List<IPickable> ignoreNodes);

        IPassSequence PrePickFrameObjectRange(BaseFrameContext frame, Point mousemin, Point mousemax, PickTarget pickTarget, List<IPickable> ignoreNodes);

        /// <summary>
        /// Face range picks take their ignore list as integers rather than IPickable, and also name
        /// the part whose faces are picked.
        /// </summary>
        IPassSequence PrePickFrameFaceRange(BaseFrameContext frame, Point mousemin, Point mousemax, PickTarget pickTarget, IPartInstanceDataModel part, List<int> ignoreNodes);

        IPassSequence PrePickFrameFaceCircleRange(BaseFrameContext frame, Point mousemin, Point mousemax, PickTarget pickTarget, IPartInstanceDataModel part, List<int> ignoreNodes);

        IPassSequence GenerateSupportPasses(BaseFrameContext frame);

        /// <summary>
        /// Baking is split into a pre-baking frame for a part's mesh and baking frames that add a
        /// transform and a BakingTypeEnum.
        /// </summary>
        IPassSequence PassGeneratePreBakingFrame(BaseFrameContext frame, Guid partGuid, IMeshWrapper partMesh);

        IPassSequence PassGenerateBakingFrame(BaseFrameContext frame, Guid partGuid, Matrix34 transform, Guid resultGuid, Int2 resolution,
            Daldarix.LorbeTra.Drawing.PassConstruction.GeometryBakingPassGenerator.BakingTypeEnum bakeType);

        IPassSequence PassGenerateVertexBakingFrame(BaseFrameContext frame, Daldarix.Common.Interfaces.Draw.IMesh partMesh,
            Matrix34 transform,
            Daldarix.LorbeTra.Drawing.PassConstruction.GeometryBakingPassGenerator.BakingTypeEnum bakeType);
    }
}
