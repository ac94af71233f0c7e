/*
 * Declares a plug-in importer whose capability record says it supplies geometry, materials,
 * texture references and cameras, and tessellates internally rather than passing on tessellatable
 * geometry. The record and matrix are built once in the static constructor and returned by the
 * overriding properties to every instance. No file patterns are registered here.
 */
using System;

using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;

namespace Daldarix.Importers.SimLab
{
    [PlugIn("SimLab Importers", Version = "1.0.0.0")]
    public class SimLabImporters : SimLabImporterBase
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

        static SimLabImporters()
        {
            sceneImporterInfo = new SceneImporterInfo
            {
                ProvidesGeometryData = true,
                ProvidesMaterialData = true,
                ProvidesTextureReferenceData = true,
                ProvidesTessellatableGeometryData = false,
                ProvidesInternalTessellation = true,
                ProvidesCameraData = true,
            };

            // Identity means the importer declares no axis swap, rotation or scale for incoming
            // coordinates.
            coordinateSystemMatrix = Matrix34.Identity;

        }

        #endregion
    }
}
