/*
 * A node wrapping ImportSettings, which is serialized as an XML element. Guid remapping is passed
 * on to those settings and does nothing when none are set.
 */
using System;
using System.Xml.Serialization;
using Daldarix.Common.Asset.Import;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class ImportSettingsNode : BaseNode {
          [XmlElement]
          public ImportSettings ImportSettings { get; set; }

          public override void ChangeGuidReference(Guid oldGuid, Guid newGuid) {
               if(this.ImportSettings != null) {
                    this.ImportSettings.ChangeGuidReference(oldGuid, newGuid);
               }
          }
     }
}
