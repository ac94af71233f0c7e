using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// Backplate image node. Only its texture counts as a reference.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class BackgroundPlateNode : BaseNode
    {
        public BackgroundPlateNode()
        {
            TextureOperations = new TextureOperations {EnableTextureModulation = true};
            // A 1 by 1 scale leaves the plate unscaled in both directions.
            BackplateScale = new Float2(1.0f, 1.0f);
        }
        /// <summary>
        /// The texture used for the background (nodes must exist in the scene graph).
        /// </summary>
        public Guid TextureGuid
        {
            get; 
            set;
        }
        /// <summary>
        /// Width and height scalar and aspect ratio.
        /// </summary>
        public Float2 BackplateScale
        {
            get;
            set;
        }
        public TextureOperations TextureOperations { get; set; }
        /// <summary>
        /// The camera used with this Background Plate.
        /// </summary>
        public Guid CameraGuid { get; set; }
        /// <summary>
        /// Determines if this background plate is backing a sphere
        /// </summary>
        public bool FillBackground { get; set; }
        /// <summary>
        /// Indicates whether this node can be live update changed or not.
        /// </summary>
        public bool CanBeLiveUpdated { get; set; }

        #region IBaseNode Members

        /// <summary>
        /// Only TextureGuid is reported here and remapped in ChangeGuidReference. It is listed even
        /// when empty. CameraGuid takes no part in reference remapping.
        /// </summary>
        public override IList<Guid> GetAllReferencedNodes()
        {
            List<Guid> allGuids = new List<Guid>
                               {
                                   TextureGuid
                               };

            return allGuids;
        }

        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            if (TextureGuid == oldGuid)
            {
                TextureGuid = newGuid;
            }
        }

        #endregion
    }
}
