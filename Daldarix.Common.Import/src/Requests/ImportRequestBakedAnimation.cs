using System;
using Daldarix.Common.Asset.Import;
using Daldarix.Exchange.Scene;

namespace Daldarix.Common.Import.Requests
{
    /// <summary>
    /// This request class is for importing baked animition settings for a node off the declared scene.
    /// </summary>
    [Serializable]
    public class ImportRequestBakedAnimation : ImportRequest
    {
        // Overridden because we want a OperationDescription that says "Importing baked animation on node X"
        public override string OperationDescription
        {
            // Formats SceneNodeId with its ToString, and an AnimationSetName of null shows as
            // empty.
            get { return String.Format("Importing baked animation for node '{0}' in animation set '{1}'", SceneNodeId, AnimationSetName); }
        }

        /// <summary>
        /// Identify the scene node that is to be affected by this import.
        /// </summary>
        public SceneNodeId SceneNodeId { get; set; }

        /// <summary>
        /// Name the animation set that is to be used to store the anim created by this item.
        /// </summary>
        public string AnimationSetName { get; set; }

        /// <summary>
        /// Carried along for the import but not used in the description.
        /// </summary>
        public ImportSettings ImportSettings { get; set; }
    }
}
