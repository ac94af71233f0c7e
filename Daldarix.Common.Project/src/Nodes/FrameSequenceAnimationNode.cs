/*
 * An animation node holding a baked animation asset handle, a time range and visualization
 * options. The constructor only switches on the inherited RibbonEnabled flag, so the time and
 * visualization values start at their type defaults.
 */
using Daldarix.Common.Asset.Asset;

namespace Daldarix.Common.Project.Nodes {
     using System;

     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class FrameSequenceAnimationNode : AnimationNode {
          public FrameSequenceAnimationNode() {
               this.RibbonEnabled = true;
          }

          //
          // Public API
          //

          public BakedAnimationHandle AssetHandle { get; set; }

          public Single MinTime { get; set; }
          public Single MaxTime { get; set; }
          public Single VisualizationThickness { get; set; }
          public Single VisualizationPulseRate { get; set; }
          public Single VisualizationSegmentTime { get; set; }
          public Boolean VisualizationDisplaySegmentOrientation { get; set; }

     }
}
