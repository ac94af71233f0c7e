/*
 * Request to load an IES profile from Uri. The description shows only the file name taken from
 * that Uri, without its path.
 */
using System;

using Daldarix.Common.Base.General;

namespace Daldarix.Common.Import.Requests
{
    [Serializable]
    public class ImportRequestIesProfile : ImportRequest
    {
        public Uri Uri { get; set; }
        public override string OperationDescription
        {
            get
            {
                var fileName = UriOperations.ExtractFilenameWithoutPath(Uri);
                return String.Format("Loading IES Profile : '{0}'", fileName);
            }
        }
    }
}
