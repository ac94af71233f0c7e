using System;
using System.Collections.Generic;

using PhysX.Net;

using Daldarix.Common.Asset.Types;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Utility;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ActionModels;
using Daldarix.Common.DataModel.DataModels.AreaModels;
using Daldarix.Common.DataModel.DataModels.AreaModels.LightArea;
using Daldarix.Common.DataModel.DataModels.VisualModels;
using Daldarix.Common.Exchange.Methods;
using Daldarix.Common.Graphics.GDIObjects;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.ActionPhysics;
using Daldarix.Common.Interfaces.GenerationModels;
using Daldarix.Common.Panarchy.Panarchy.Graph;
using Daldarix.Common.Panarchy.Panarchy.Panel;
using Daldarix.Common.Panarchy.Panarchy.Project;
using Daldarix.Common.Panarchy.Panarchy.Project.Interfaces;
using Daldarix.Common.Panarchy.Panarchy.Quad;
using Daldarix.Common.Project.Types;
using Action = Daldarix.Common.DataModel.DataModels.ActionModels.Action;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
namespace Daldarix.Common.DataModel.DataProvider
{
    public partial class FileToRuntimeConverter
    {
        /// <summary>
        /// Subtree of the project whose saved content this converter turns into runtime objects;
        /// set once in the constructor and never replaced.
        /// </summary>
        private readonly ProjectSubtree fileSubtree;

        /// <summary>
        /// Only this class can change the version; outside code can read it.
        /// </summary>
        public float FileVersionBeingConverted { get; private set; }
        private readonly string storePath;

        /// <summary>
        /// Runtime objects already created, keyed by Guid, so each identifier maps to at most one
        /// object; a duplicate key makes Dictionary.Add throw.
        /// </summary>
        readonly Dictionary<Guid, BaseDataModel> runtimeTable = new Dictionary<Guid, BaseDataModel>();

        /// <summary>
        /// fileVersionBeingConverted defaults to 0.0 when the caller gives no version.
        /// </summary>
        public FileToRuntimeConverter(ProjectSubtree fileSubtree, string storePath, float fileVersionBeingConverted = 0.0f)
        {
            this.fileSubtree = fileSubtree;
            FileVersionBeingConverted = fileVersionBeingConverted;
            this.storePath = storePath;
        }
    }
}
