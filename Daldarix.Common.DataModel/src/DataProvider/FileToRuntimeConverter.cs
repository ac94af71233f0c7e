/*
 * Holds what a conversion from a file-side project subtree to runtime data models works from: the
 * source subtree, a store path, the file version and a table of runtime models keyed by Guid; the
 * constructor only stores its arguments.
 */
using System;
using System.Collections.Generic;


using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Image;
using Daldarix.Common.Project.Types;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
namespace Daldarix.Common.DataModel.DataProvider
{
    public partial class FileToRuntimeConverter
    {
        private readonly ProjectSubtree fileSubtree;

        /// <summary>
        /// Stays 0.0 when the caller passes no version, and only this class can set it.
        /// </summary>
        public float FileVersionBeingConverted { get; private set; }
        private readonly string storePath;

        /// <summary>
        /// Starts empty for each converter, and it holds at most one model per Guid because
        /// dictionary keys are unique.
        /// </summary>
        readonly Dictionary<Guid, BaseDataModel> runtimeTable = new Dictionary<Guid, BaseDataModel>();

        public FileToRuntimeConverter(ProjectSubtree fileSubtree, string storePath, float fileVersionBeingConverted = 0.0f)
        {
            this.fileSubtree = fileSubtree;
            FileVersionBeingConverted = fileVersionBeingConverted;
            this.storePath = storePath;
        }
    }
}
