/*
 * Holds one texture reference plus scale and texture-operation settings for a plate node. The
 * constructor enables texture modulation and transparency from alpha and sets the scale to (1, 1).
 * GetAllReferencedNodes reports this single Guid and ChangeGuidReference rewrites only it, keeping
 * the two methods in step.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class ForegroundPlateNode : BaseNode {
          public Guid TextureGuid { get; set; }

          public ForegroundPlateNode() {
               this.TextureOperations = new TextureOperations();

               TextureOperations.EnableTextureModulation = true;
               TextureOperations.EnableTransparencyFromAlpha = true;
               this.FrontplateScale = new Float2 (1.0f, 1.0f);
          }

          //
          // Public API
          //

          public Float2 FrontplateScale { get; set; }

          public TextureOperations TextureOperations { get; set; }

          public override IList<Guid> GetAllReferencedNodes() {
               // The list always has exactly one element, even when TextureGuid has not been set.
               return new List<Guid>() {this.TextureGuid};
          }

          public override void ChangeGuidReference(Guid oldGuid, Guid newGuid) {
               // Update Texture Node Guid
               if (this.TextureGuid == oldGuid) {
                    this.TextureGuid = newGuid;
               }
          }
     }
}
