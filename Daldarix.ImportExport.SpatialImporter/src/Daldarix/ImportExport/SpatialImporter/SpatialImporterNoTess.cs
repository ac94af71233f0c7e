/*
 * Registers a second, polygon-only plug-in on top of SpatialImporter. After the base constructor
 * has filled SceneImporterInfo, it turns off tessellatable geometry, raises the priority from 10
 * to 11, and replaces the file pattern list with six formats.
 */
using System;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Scene;

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <exclude />
    [PlugIn("Spatial Importer (poly-only)", Version = "1.0.0.0")]
    public class SpatialImporterNoTess : SpatialImporter
    {
	    /// <exclude />
        public SpatialImporterNoTess()
        {
	        bool succeeded = false;
            try
            {
                _sceneImporterInfo.ProvidesTessellatableGeometryData = false;
                _sceneImporterInfo.ImporterPriority = 11;
                // Cleared first so only the six patterns below stay registered.
                _sceneImporterInfo.FileTypeDescriptionToFilePatternListDictionary.Clear();
                _sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("3DXML", "*.3dxml");
                _sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("STL", "*.stl");
                _sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("COLLADA", "*.dae");
                _sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("Autodesk FBX Scene", "*.fbx");
                _sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("OBJ Scene", "*.obj");
                _sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("3MF", "*.3mf");
                GC.KeepAlive(this);

	            succeeded = true;
            }
            finally
            {
	            // If any step above throws, Dispose(true) unloads through the background queue
	            // before the exception leaves the constructor.
	            if (!succeeded)
		            Dispose(true);
            }
        }
    }
}
