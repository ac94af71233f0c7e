using System;
using System.Collections.Generic;

using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Import;


namespace Daldarix.Common.Import.Requests
{
    /// <summary>
    /// This class is a request for import settings from a collection of file URIs.
    /// </summary>
    [Serializable]
    public class ImportRequestImportSettings : ImportRequest
    {
        /// <summary>
        /// ImportRequestImportSettings ctor, this stores the important details to load and generate a default
        /// (or read the user saved) xml file that is the resulting details of importing a broader set of files.
        /// </summary>
        public ImportRequestImportSettings(IEnumerable<Uri> importFileUris, 
            IMeshRefinementData meshRefinementSettings, 
            ImportMaterialMappingGroupingTypes materialGroupingType, 
            bool importDecals, 
            ImporterHint hint,
            string rootNodeName)
        {
            // Copies the URIs into a private list, so later changes to the caller's sequence are
            // not seen; a null sequence throws.
            this.importFileUris.AddRange(importFileUris);
            MaterialGroupingType = materialGroupingType;
            // The refinement settings object is stored by reference, not copied.
            MeshRefinementSettings = meshRefinementSettings;
            ImportDecals = importDecals;
            GetRootNodeName = rootNodeName;
            ImporterHint = hint;
        }

        /// <summary>
        /// Call this method to receive a usable List, of <see cref="Uri"/> object references.
        /// </summary>
        public IList<Uri> GetFileUriList()
        {
            // A fresh copy is returned on every call, so callers can change it without touching
            // the request.
            var filesList = new List<Uri>();
            filesList.AddRange(importFileUris);
            return filesList;
        }

        private readonly List<Uri> importFileUris = new List<Uri>();

        /// <summary>
        /// Call this property to decertain whether or not to import decals.
        /// </summary>
        public bool ImportDecals { get; }

        /// <summary>
        /// Call this property to decertain whether or not to group materials, or to import multiple geometry
        /// files to be assigned to a single material.
        /// </summary>
        public ImportMaterialMappingGroupingTypes MaterialGroupingType { get; }

        /// <summary>
        /// Override <see cref="ImportRequest.OperationDescription"/>
        /// </summary>
        public override string OperationDescription
        {
            get
            {
                // Fixed text, because this request can cover many files at once.
                return "Generating default import settings";
            }
        }

        /// <summary>
        /// Call this method to retrieve the root node name that will be applied to the scene.
        /// </summary>
        public string GetRootNodeName { get; }

        /// <summary>
        /// The <see cref="Daldarix.Common.Base.Types.ImporterHint"/> given for this request.
        /// </summary>
        public ImporterHint ImporterHint { get; protected set; }

        /// <summary>
        /// The <see cref="IMeshRefinementData"/> object assigned in the ctor.
        /// </summary>
        public IMeshRefinementData MeshRefinementSettings { get; }
    }

}
