/*
 * Exposes the scene exporter manager through a context interface, with ExporterManager named as
 * its implementation type.
 */
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.LorbeTra.Export.Contexts
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IExportContext
	{
		[ Implementation(typeof(ExporterManager ))]
		Daldarix.Common.Interfaces.Export.ISceneExporterManager ExporterManager { get; }
	}
}
