/*
 * Supplies shared drawing resources: a full-turn arc mesh, two identical unit circle meshes with
 * orthographic texture mapping, and a watermark texture. Each getter checks its private field
 * first and builds the resource only when that field is still null, so repeated reads return the
 * same instance and nothing is created until a caller asks for it. Only the watermark texture
 * depends on outside state, through the injected watermark image source.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing {
    public class NeurayDrawingToolkit : INeurayDrawingToolkit {
        /// <summary>
        /// Read on every WatermarkWrapper access; its Watermark value decides whether any texture
        /// is returned at all.
        /// </summary>
        private readonly IWatermarkImage watermarkImage;

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="watermarkImage">Watermark image.</param>
        public NeurayDrawingToolkit(IWatermarkImage watermarkImage) => this.watermarkImage = watermarkImage;

        /// <summary>
        ///  Retrieves the full arc mesh created procedurally as required.
        /// </summary>
        public Common.Asset.Direct3DWrapper.MeshWrapper FullArc {
            get {
                if (fullArc != null) {
                    return fullArc;
                }

                // 2π radians is one full turn, so this arc closes into a complete ring.
                var proceduralMeshData = new ProceduralArcData(1f, 0f, 2f * (float)Math.PI);
                fullArc = new Common.Asset.Direct3DWrapper.MeshWrapper();
                fullArc.InitializeProceduralMesh(ProceduralMeshType.Arc, proceduralMeshData);
                return fullArc;
            }
        }

        /// <summary>
        ///  Retrieves a circle mesh usable as a placable canvas with the axis of the circle. UV (0,0) is in the upper left.
        /// </summary>
        public Common.Asset.Direct3DWrapper.MeshWrapper ScreenCircle1 {
            get {
                if (screenCircle1 != null) {
                    return screenCircle1;
                }

                screenCircle1 = new Common.Asset.Direct3DWrapper.MeshWrapper();
                var proceduralMeshData = new ProceduralCircleData(1f) {
                    Transform = new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.NegYAxis, Float3.Origin)
                };

                screenCircle1.InitializeProceduralMesh(ProceduralMeshType.Circle, proceduralMeshData);
                // The mapping matrix differs from the mesh transform only in its third axis, which
                // is Y here and NegY above.
                screenCircle1.TextureCoordinateMappingSet.AddMappingToAllChannels(new TextureCoordinateMappingOrtho(new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.YAxis, Float3.Origin)));
                return screenCircle1;
            }
        }

        /// <summary>
        ///  Retrieves a circle mesh usable as a placable canvas with the axis of the circle.
        /// </summary>
        public Common.Asset.Direct3DWrapper.MeshWrapper ScreenCircle2 {
            get {
                if (screenCircle2 != null) {
                    return screenCircle2;
                }

                // Built exactly like ScreenCircle1 but cached in its own field, so the two
                // properties hand out distinct mesh instances.
                screenCircle2 = new Common.Asset.Direct3DWrapper.MeshWrapper();
                var proceduralMeshData = new ProceduralCircleData(1f) {
                    Transform = new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.NegYAxis, Float3.Origin)
                };

                screenCircle2.InitializeProceduralMesh(ProceduralMeshType.Circle, proceduralMeshData);
                screenCircle2.TextureCoordinateMappingSet.AddMappingToAllChannels(new TextureCoordinateMappingOrtho(new Matrix34(Float3.XAxis, Float3.ZAxis, Float3.YAxis, Float3.Origin)));
                return screenCircle2;
            }
        }

        /// <summary>
        ///  Retrieve watermark image as a <see cref="TextureWrapper"/> instance
        /// </summary>
        public TextureWrapper WatermarkWrapper {
            get {
                // This check runs before the cache lookup, so a Watermark that becomes null yields
                // null even after a texture was built.
                if (watermarkImage.Watermark == null) {
                    return null;
                }
                // Once built, the cached texture is returned without comparing it to the current
                // Watermark, so a replaced image is not picked up.
                if (watermarkWrapper != null) {
                    return watermarkWrapper;
                }

                watermarkWrapper = new TextureWrapper();
                watermarkWrapper.InitializeFromImage(watermarkImage.Watermark, "Watermark Image");
                return watermarkWrapper;
            }
        }

        #region shared drawing resources
        /// <summary>
        /// Each stays null until its matching getter first runs, and nothing in this class resets
        /// them afterwards.
        /// </summary>
        private MeshWrapper fullArc;
        private MeshWrapper screenCircle1;
        private MeshWrapper screenCircle2;
        private TextureWrapper watermarkWrapper;
        #endregion //shared drawing resources

    }
}
