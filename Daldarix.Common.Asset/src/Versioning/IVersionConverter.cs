using System;
using System.IO;

namespace Daldarix.Common.Asset.Versioning
{
	/// <summary>
	/// Summary description for IVersionConverter.
	/// </summary>
	public interface IVersionConverter
    {
        float VersionIn { get;	}

        float VersionOut { get;	}

		/// <summary>
		/// Reads a file in VersionIn format and writes it out as VersionOut.
		/// </summary>
		void Convert ( Stream inStream, Stream outStream );

	}
}
