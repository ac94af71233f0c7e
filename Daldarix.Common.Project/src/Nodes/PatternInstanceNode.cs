/*
 * Stores the data of a pattern instance node: model and animation Guid lists, a Float3 count, a
 * source model Guid, an environment-pass flag, opacity and a single pattern data object. The node
 * can be moved, rotated and scaled. Both Guid lists are get-only and created with the node, so
 * callers fill them but cannot replace them.
 */
using System;
using System.Xml.Serialization;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class PatternInstanceNode : PositionableNode {
          public PatternInstanceNode() {
               this.IsMovable   = true;
               this.IsRotatable = true;
               this.IsScalable  = true;
          }

          //
          // Public API
          //

          public GuidList ModelNodeGuidList { get ; } = new GuidList();
          public GuidList AnimationNodeGuidList { get ; } = new GuidList();

          public Float3 ModelCount { get; set; }

          /// <summary>
          /// XmlSerializer chooses the element name from the runtime type, so a GridPatternData
          /// value is written as Pattern_GridPatternData and read back as that type. An
          /// APatternData subtype not listed here cannot be serialized.
          /// </summary>
          [XmlElement("Pattern_CirclePatternData", typeof(CirclePatternData))]
          [XmlElement("Pattern_VeePatternData",    typeof(VeePatternData))]
          [XmlElement("Pattern_GridPatternData",   typeof(GridPatternData))]
          [XmlElement("Pattern_ScatterPatternData",typeof(ScatterPatternData))]
          public APatternData PatternData { get; set; }

          public Guid SourceModelForPatternGuid { get; set; }
          public bool ShowInEnvironmentPassesOnly { get; set; }

          public Single Opacity { get; set; }
     }
}
