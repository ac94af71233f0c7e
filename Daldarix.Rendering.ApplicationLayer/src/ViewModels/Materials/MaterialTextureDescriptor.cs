/*
 * Describes one material texture slot: its identifier, data-model name, display label, tab index
 * and the filename suffixes used to recognise its files. MaterialTextureAutoLoader reads Label for
 * its prompt and SuffixList for matching.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
	[Obfuscation(Exclude = true)]
	public class MaterialTextureDescriptor
	{
		public MaterialTextureDescriptor(
			string identifier,
			string dataModelName,
			string label,
			int textureTabIndex,
			List<string> suffixList)
		{
			this.Identifier = identifier;
			this.DataModelName = dataModelName;
			this.Label = label;
			this.TextureTabIndex = textureTabIndex;
			// The caller's list is stored by reference, so later changes to it are seen here.
			this.SuffixList = suffixList;
		}

		public string Identifier { get; }
		public string DataModelName { get;}
		public string Label { get; set; }
		public int TextureTabIndex { get; }
		public List<string> SuffixList { get; set; }
	}
}
