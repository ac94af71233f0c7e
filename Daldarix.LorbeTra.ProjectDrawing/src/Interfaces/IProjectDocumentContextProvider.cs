/*
 * Exposes a document context together with an event that signals when that context changes.
 */
using System;
using System.Reflection;
using Daldarix.Common.Interfaces.Contexts;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	[Obfuscation(Exclude = true)]
	public interface IProjectDocumentContextProvider
	{
		IDocumentBaseContext DocumentContext { get; }

		event EventHandler DocumentContextChanged;
	}
}
