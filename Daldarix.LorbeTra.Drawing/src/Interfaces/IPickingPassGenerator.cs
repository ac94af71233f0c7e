/*
 * Adds picking work to a drawing pass and reads results back. Generate methods write into the pass
 * for one mouse point or a min-max rectangle. Read methods return the hit object, a face index,
 * lists of hits, or a position or normal. Three pick targets are exposed for callers that need the
 * picking textures directly.
 */
using System.Collections.Generic;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPickingPassGenerator
    {
        bool RecreateLargePickBuffers { get; set; }
        void GeneratePositionPicking(IDrawingPass drawingPass, Point mouse, List<IPickable> ignoreNodes);

        void GenerateObjectPicking(IDrawingPass drawingPass, Point mouse, PickTarget pickTarget, List<IPickable> ignoreNodes);

        void GenerateFacePicking(IDrawingPass drawingPass, Point mouse, PickTarget pickTarget, List<IPickable> ignoreNodes);

        void GenerateObjectRangePicking(IDrawingPass drawingPass, Point mousemin, Point mousemax, PickTarget pickTarget,
            List<IPickable> ignoreNodes);

        void GenerateFaceRangePicking(IDrawingPass drawingPass, Point mousemin, Point mousemax, PickTarget pickTarget,
            List<int> ignoreNodes);

        void GenerateFaceCircleRangePicking(IDrawingPass drawingPass, Point mousemin, Point mousemax, PickTarget pickTarget,
            List<int> ignoreNodes);

        /// <summary>
        /// The general range form also takes a MaterialDescription.SpecialOutputEnum and works on
        /// pickables rather than integer ignore lists.
        /// </summary>
        void GeneratePickingRange(IDrawingPass drawingPass, MaterialDescription.SpecialOutputEnum output, Point mousemin, Point mousemax, PickTarget pickTarget, List<IPickable> ignoreNodes);

        IPickable ReadPickingObjectResults(IDrawingPass drawingPass);

        /// <summary>
        /// Face reads take the part rather than a drawing pass.
        /// </summary>
        int ReadPickingFaceResults(IPartInstanceDataModel part);

        IPickable ReadPickingObjectResultsClosestPixel(IDrawingPass drawingPass);

        int ReadPickingFaceResultsClosestPixel(IPartInstanceDataModel part);

        /// <summary>
        /// Range reads take a rectangle and a minimum pixel count.
        /// </summary>
        List<IPickable> ReadPickingObjectRangeResults(IDrawingPass drawingPass, Point mousemin, Point mousemax, int minpixelcount);

        List<int> ReadPickingFaceRangeResults(IDrawingPass drawingPass, IPartInstanceDataModel part, Point mousemin, Point mousemax, int minpixelcount);

        /// <summary>
        /// The out flag reports whether anything was hit, so the returned Float3 must be read
        /// together with it.
        /// </summary>
        Float3 ReadPickingPositionResults(IDrawingPass drawingPass, out bool hitSomething);

        ITextureUsage GetPickTarget();
        ITextureUsage GetPickTargetHigh();
        ITextureUsage GetPickTargetBig();
        void GenerateNormalPicking(IDrawingPass drawingPass, Point mousePosition, List<IPickable> ignoreNodes);
        Float3 ReadPickingNormalResults(IDrawingPass drawingPass, out bool hitSomething);
    }
}
