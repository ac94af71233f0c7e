/*
 * Groups the four builders used to assemble an exported scene document; only the exchange scene
 * provider builder is given an implementation type, the other three carry no attribute.
 */
using Daldarix.LorbeTra.Export.SceneAssembly;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.LorbeTra.Export.Contexts
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IExportDocumentContext
	{

		[Implementation(typeof(ExchangeSceneProviderBuilder))]
		ExchangeSceneProviderBuilder ExchangeSceneProviderBuilder { get; }
		AnimationDataBuilder AnimationDataBuilder { get; }
		MeshDataBuilder MeshDataBuilder { get; }
		MaterialDataBuilder MaterialDataBuilder { get; }
	}
}
