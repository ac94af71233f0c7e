using System;

namespace Daldarix.Common.Asset.IO
{
	/// <summary>
	/// Summary description for IPathWrapper.
	/// </summary>
	public interface IPathWrapper
    {
        /// <summary>
        /// Declared here so implementers must give a path string instead of relying on the
        /// inherited default.
        /// </summary>
        string ToString();

        Uri ToUri();
    }

}
