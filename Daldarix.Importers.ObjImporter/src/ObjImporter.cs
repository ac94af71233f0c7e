/*
 * Wraps an OBJ file reader as a scene importer plug-in. Load builds an ObjFile from a path and
 * that path's directory, and the fetch methods pass on its tree root and its per-node data. The
 * objFile field is the only per-instance state. Unload and Dispose clear it, after which FetchTree
 * and the single-node FetchData throw until Load runs again. Importer metadata and the coordinate
 * matrix are static and shared by every instance.
 */
using Daldarix.Exchange.Common.PlugIn;
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Tessellation.Types;
using Daldarix.Common.Base;
using Daldarix.Importers.ObjSupport;

namespace Daldarix.Importers.ObjImporter
{
    [PlugIn("OBJ Importer", Version = "1.0.0.0")]
    public class ObjImporter : ISceneImporter, ISceneProvider
    {
        static readonly SceneImporterInfo sceneImporterInfo = new SceneImporterInfo
        {
            ProvidesGeometryData = true,
            ProvidesMaterialData = true,
            ProvidesTextureReferenceData = true,
        };

        static ObjImporter()
        {
            // Runs once per type before first use, so the "*.obj" pattern is registered on the
            // shared info before any instance reports SceneImporterInfo.
            sceneImporterInfo.AddFileTypeDescriptionAndPatternSet("OBJ Scene", "*.obj");
        }

        Importers.ObjSupport.ObjFile objFile;

        /// <summary>
        /// A rotation of minus pi over two (minus 90 degrees) about the Y axis, built once and
        /// returned unchanged by CoordinateSystemMatrix.
        /// </summary>
        static readonly Daldarix.Exchange.Common.Types.Matrix34 coordinateSystemMatrix
            = Daldarix.Exchange.Common.Types.Matrix34.BuildRotationMatrixY(-(float)Math.PI / 2);

        //
        // IImporter
        //

        public virtual bool AcceptsHint(ImporterHint hint)
        {
            // Of all hints, only Priority is accepted.
            return hint == ImporterHint.Priority;
        }

        public Daldarix.Exchange.Common.Types.Matrix34 CoordinateSystemMatrix { get { return coordinateSystemMatrix; } }

        public SceneImporterInfo SceneImporterInfo { get { return sceneImporterInfo; } }

        public List<string> AssemblySubfiles
        {
            get
            {
                return new List<string>();
            }
        }

        public List<ImportWarning> GetWarningMessages()
        {
            return new List<Exchange.Scene.ImportWarning>();
        }

        public bool preLoad(string filename)
        {
            // Preloading is declined for every file; all reading happens in Load.
            return false;
        }

        public bool Load(string filename, MeshRefinementData tessSettings, ProgressReportDelegate progressReportDelegate)
        {
            // The directory part of filename is passed alongside the full path, and a fresh empty
            // list is passed each time.
            this.objFile = new Importers.ObjSupport.ObjFile(filename, Path.GetDirectoryName(filename), new List<string>());

            // A constructor result is never null, so this returns true whenever ObjFile
            // construction does not throw.
            return this.objFile != null;
        }

        public void Unload()
        {
            this.objFile = null;
        }

        public string GetFilename()
        {
            if (this.objFile == null)
                return string.Empty;
            return this.objFile.Filename;
        }

        public SceneNode FetchTree()
        {
            if (this.objFile == null)
                throw new ApplicationException("Must call Load() before FetchTree()");
            return this.objFile.ImportTreeRoot;
        }

        public SceneNode FetchTree(string configName)
        {
            if (this.objFile == null)
                throw new ApplicationException("Must call Load() before FetchTree()");
            // configName is ignored: every configuration name yields the same tree as the
            // parameterless overload.
            return FetchTree();
        }

        public IDictionary<string, SceneNode> FetchRootNodeList()
        {
            Dictionary<String, SceneNode> nodeDict = new Dictionary<string, SceneNode>();
            // The single "Default" entry comes from FetchTree, so this throws when nothing is
            // loaded.
            nodeDict.Add("Default", FetchTree());
            return nodeDict;
        }

        public SceneNodeData FetchData(SceneNode importNode)
        {
            if (this.objFile == null)
                throw new ApplicationException("Must call Load() before FetchData()");
            return this.objFile.FetchData(importNode);
        }

        public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> importNodes)
        {
            Dictionary<SceneNodeId, SceneNodeData> retData = new Dictionary<SceneNodeId, SceneNodeData>();

            foreach (var importNode in importNodes)
                retData.Add(importNode.NodeId, this.objFile.FetchData(importNode));
            return retData;
        }

        public void Shutdown()
        {
        }

        public void Dispose()
        {
            // As with Unload, only the reference is dropped.
            this.objFile = null;
        }
    }
}
