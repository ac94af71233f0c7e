using System;
using Daldarix.Common.Asset.Import;

namespace Daldarix.Common.Import.Requests
{
	[Serializable]
	public class ImportRequestSourceInfo : ImportRequest
	{
		/// <summary>
		/// Settings are held by reference, so later changes to that object are seen through this
		/// request.
		/// </summary>
		private readonly ImportSettings importSettings;

		public ImportSettings ImportSettings
		{
			get { return this.importSettings; }
		}

		public ImportRequestSourceInfo(ImportSettings importSettings)
		{
			this.importSettings = importSettings;
		}

		/// <summary>
		/// Human Readable description, like, "Importing translation" / DESIGN NOTE: This could also include an ID that can link to language specific text
		/// </summary>
		public override string OperationDescription
		{
			get
			{
				return "Retrieving model file information";
			}
		}
	}
}
