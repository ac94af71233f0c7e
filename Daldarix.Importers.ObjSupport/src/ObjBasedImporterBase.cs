/*
 * Imports a scene by running an external converter, configured by a subclass, that writes an OBJ
 * file into a fresh temporary directory. That output is then parsed into an ObjFile kept in
 * objFile. Subclasses provide the process start info, importer metadata and coordinate matrix, and
 * can choose where images are resolved. Load must succeed before FetchTree or FetchData, which
 * read the parsed tree and node data from objFile; Unload drops it again.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Daldarix.Importers.ObjSupport
{
    public abstract class ObjBasedImporterBase : ISceneImporter, ISceneProvider
    {
        /// <summary>
        /// Set only by a successful Load and cleared by Unload; while it is null, FetchTree and
        /// FetchData(SceneNode) throw.
        /// </summary>
        private ObjFile objFile = null;

        #region Abstract and Virtual Methods

        public abstract SceneImporterInfo SceneImporterInfo { get; }

        public abstract Daldarix.Exchange.Common.Types.Matrix34 CoordinateSystemMatrix { get; }

        public abstract List<string> AssemblySubfiles { get; }

        protected abstract ProcessStartInfo GetProcessStartInfo(string inputPath, string outputPath);

        /// <summary>
        /// When true, Load tells ObjFile to resolve images next to the converter's output instead
        /// of next to the source file.
        /// </summary>
        protected virtual bool LoadImageDataFromOutputDirectory { get { return false; } }

        protected virtual IEnumerable<string> DefaultImageExtensions { get { return new string[] { }; } }

        #endregion Abstract and Virtual Methods

        #region ISceneImporter Methods

        public List<ImportWarning> GetWarningMessages()
        {
            return new List<ImportWarning>();
        }

        // Use the base implementation (accept the hint if it's valid for the importer)
        public virtual bool AcceptsHint(ImporterHint hint)
        {
            return (hint == ImporterHint.Priority);
        }

        public bool preLoad(string filename)
        {
            return false;
        }

        public bool Load(string filename, MeshRefinementData tessSettings, ProgressReportDelegate progressReportDelegate)
        {
            // pick a guaranteed unique tmp directory
            string outputDir;
            // Draws new GUIDs until the path does not exist yet, so each load gets a directory of
            // its own.
            do
            {
                outputDir = Path.GetTempPath() + System.Guid.NewGuid().ToString();
            } while (Directory.Exists(outputDir));

            Directory.CreateDirectory(outputDir);

            var objTmpFile = Path.Combine(outputDir, Path.GetFileNameWithoutExtension(filename) + ".obj");
            var mtlTmpFile = Path.Combine(outputDir, Path.GetFileNameWithoutExtension(filename) + ".mtl");

            try
            {
                try
                {
                    // Removes stale outputs so that a leftover file cannot be mistaken for this
                    // run's result.
                    if (File.Exists(objTmpFile)) File.Delete(objTmpFile);
                    if (File.Exists(mtlTmpFile)) File.Delete(mtlTmpFile);

                    var processInfo = GetProcessStartInfo(filename, objTmpFile);
                    // The converter runs without a console window and the call blocks until it
                    // exits. If Process.Start returns null, no wait happens and the output check
                    // below decides the result.
                    processInfo.CreateNoWindow = true;
                    processInfo.ErrorDialog = true;
                    var exporterProgram = Process.Start(processInfo);
                    if (exporterProgram != null)
                        exporterProgram.WaitForExit();
                }
                catch (Exception ex)
                {
                    // Any failure to start the converter or wait on it surfaces as a
                    // FileLoadException naming the source file, with the cause as the inner
                    // exception.
                    throw new FileLoadException(String.Empty, filename, ex);
                }

                // A converter that exited without writing the OBJ yields false and leaves any
                // previously loaded objFile in place.
                if (!File.Exists(objTmpFile))
                {
                    return false;
                }

                // Create in-memory scene graph
                objFile = new ObjFile(objTmpFile,
                    LoadImageDataFromOutputDirectory ? Path.GetDirectoryName(objTmpFile) : Path.GetDirectoryName(filename),
                    DefaultImageExtensions);

                return (objFile != null);
            }
            finally
            {
                // The temp directory is deleted on every exit, including exceptions, so everything
                // ObjFile needs from it must be read during construction.
                Directory.Delete(outputDir, true);
            }
        }

        public void Unload()
        {
            objFile = null;
        }

        public void Shutdown()
        {
        }

        #endregion ISceneImporter Methods

        #region ISceneProvider Methods

        public string GetFilename()
        {
            if (objFile == null)
            {
                return string.Empty;
            }

            return objFile.Filename;
        }

        public SceneNode FetchTree()
        {
            if (objFile == null)
            {
                throw new ApplicationException("Must call Load() before FetchTree()");
            }

            return objFile.ImportTreeRoot;
        }

        public SceneNode FetchTree(string configName)
        {
            // WaveFront doesn't support configurations
            return FetchTree();
        }

        public IDictionary<string, SceneNode> FetchRootNodeList()
        {
            // Exposes the single tree under the key "Default", and throws like FetchTree when
            // nothing is loaded.
            return new Dictionary<string, SceneNode> { { "Default", FetchTree() } };
        }

        public SceneNodeData FetchData(SceneNode importNode)
        {
            if (objFile == null)
            {
                throw new ApplicationException("Must call Load() before FetchData()");
            }

            return objFile.FetchData(importNode);
        }

        public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> sceneNodes)
        {
            var sceneDataByNodeId = new Dictionary<SceneNodeId, SceneNodeData>();
            foreach (SceneNode node in sceneNodes)
            {
                // Dictionary.Add throws an ArgumentException if two nodes share a NodeId.
                sceneDataByNodeId.Add(node.NodeId, objFile.FetchData(node));
            }
            return sceneDataByNodeId;
        }

        public void Dispose()
        {
        }

        #endregion ISceneProvider Methods
    }
}
