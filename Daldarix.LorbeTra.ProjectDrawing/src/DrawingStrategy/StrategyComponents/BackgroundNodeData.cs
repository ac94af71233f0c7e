/*
 * Keeps the meshes, materials and sun-sky texture data built for one background, together with the
 * four shape values the meshes were made from. MeshEquivalent compares those stored values with a
 * background data model to tell whether the cached mesh for that background's type can still be
 * used.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Asset.Direct3DWrapper;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    internal class BackgroundNodeData
    {
        #region Properties
        public float ArcBegin { get; set; }
        public float ArcEnd { get; set; }
        public float Radius { get; set; }
        public float ImageCenterHeight { get; set; }
        #endregion

        #region Helpers

        /// <summary>
        /// Only Gumdrop and Sphere backgrounds can match; any other type returns false. A match
        /// also needs the mesh for that type to exist. Gumdrop compares all four values, while
        /// Sphere ignores the arc values. Floats are compared for exact equality, so 1.0 against
        /// 1.0000001 counts as a change.
        /// </summary>
        public bool MeshEquivalent(IBackgroundDataModel dataModel)
        {
            if (dataModel.BackgroundType == Common.Project.Base.BackgroundType.Gumdrop)
            {
                if (GumDropMesh == null ) return false;
                return (ArcBegin == dataModel.ArcBegin) && 
                    (ArcEnd == dataModel.ArcEnd) && 
                    (Radius == dataModel.Radius) && 
                    (ImageCenterHeight == dataModel.ImageCenterHeight);
            }
            if (dataModel.BackgroundType == Common.Project.Base.BackgroundType.Sphere)
            {
                if (SphereMesh == null ) return false;
                return (Radius == dataModel.Radius) && (ImageCenterHeight == dataModel.ImageCenterHeight);
            }
            return false;
        }
        #endregion

        public MeshWrapper GumDropMesh;
        public MeshWrapper SphereMesh;
        public GroundMaterial ShadowMaterial;
        public ColorMaterial ColorMaterial;
        public TextureWrapper SunSkyTexture;
        public ProceduralSunSkyEnvironmentTextureData SunSkyCreatedData;
    }

}
