using System;
using System.Collections.Generic;

namespace Daldarix.Common.Import.Requests
{
	[Serializable]
	public class ImportRequestSceneImporter : ImportRequest
	{
		/// <summary>
		/// Owned list, filled once in the constructor; callers only ever receive copies of it.
		/// </summary>
		private readonly List<Uri> importFileUris = new List<Uri>();
		
		/// <summary>
		/// Returns a fresh copy each call, so changes made by the caller never reach the request's
		/// own list.
		/// </summary>
		public IList<Uri> GetFileUriList()
		{
			List<Uri> fileUrisList = new List<Uri>();
			fileUrisList.AddRange(this.importFileUris);
			return fileUrisList;
		}

		/// <summary>
		/// A null sequence throws from AddRange; an empty one yields a request with no files.
		/// </summary>
		public ImportRequestSceneImporter(IEnumerable<Uri> importFileUris)
		{
			this.importFileUris.AddRange(importFileUris);
		}

		/// <summary>
		/// Human Readable description, like, "Importing translation" / DESIGN NOTE: This could also include an ID that can link to language specific text
		/// </summary>
		public override string OperationDescription
		{
			get
			{
				return "Generating scene importer class";
			}
		}
	}
}
