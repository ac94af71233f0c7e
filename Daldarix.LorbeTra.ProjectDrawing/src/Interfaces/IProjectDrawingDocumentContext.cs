/*
 * Per-document context tying the project drawing manager, which DoDrawing uses for bridge
 * contexts, and a shadow relevance sampler to concrete types.
 */
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	[Obfuscation(Exclude = true)]
	public interface IProjectDrawingDocumentContext
	{
		[Implementation(typeof(ProjectDrawingManager))]
		IProjectDrawingManager ProjectDrawingManager { get; }

		[Implementation(typeof(ShadowRelevanceSampler))]
		IShadowRelevanceSampler ShadowRelevanceSampler { get; }
	}
}
