/*
 * Declares a second plug-in importer that differs from the tessellating variant in two ways: its
 * capability record reports no internal tessellation, and its static constructor registers the
 * file-type descriptions and wildcard patterns offered for import. Geometry, material,
 * texture-reference and camera support are still reported, and the coordinate matrix is identity.
 * The runtime builds the record and matrix once, before the type is first used, and the overriding
 * properties return them to every instance.
 */
using System;

using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;

namespace Daldarix.Importers.SimLab
{
    [PlugIn("SimLab Importers", Version = "1.0.0.0")]
    public class SimLabImportersNoTess : SimLabImporterBase
    {
        #region properties

        public override SceneImporterInfo SceneImporterInfo
        {
            get { return sceneImporterInfo; }
        }

        public override Matrix34 CoordinateSystemMatrix
        {
            get { return coordinateSystemMatrix; }
        }

        #endregion

        #region static fields

        private static readonly SceneImporterInfo sceneImporterInfo;
        private static readonly Matrix34 coordinateSystemMatrix;

        #endregion

        #region static constructor

        static SimLabImportersNoTess()
        {
            // Both tessellation flags are false, so this variant reports neither internal
            // tessellation nor tessellatable geometry.
            sceneImporterInfo = new SceneImporterInfo
            {
                ProvidesGeometryData = true,
                ProvidesMaterialData = true,
                ProvidesTextureReferenceData = true,
                ProvidesTessellatableGeometryData = false,
                ProvidesInternalTessellation = false,
                ProvidesCameraData = true,
            };

            coordinateSystemMatrix = Matrix34.Identity;

            // adds formats to dialog which SimLab supports 
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "3D PDF",
                   "*.pdf");
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "Sketchup Scene",
                   "*.skp");
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "Autodesk 3DS Max Document",
                   "*.3ds");
            // Formats with more than one extension pass a string array, so all of their patterns
            // sit under one description.
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "Autodesk DWF",
                   new string[]
                   {
                      "*.dwf",
                      "*.dwfx",

                   });
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "Universal 3D",
                   "*.u3d");
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "Universal Scene Description (USD)",
                   "*.usdz");
            // Two extensions again share one description here through the array overload.
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet(
                   "GL Transmission Format (glTF)",
                   new string[]
                   {
                         "*.gltf",
                         "*.glb",

                   });
        }

        #endregion

    }
}
