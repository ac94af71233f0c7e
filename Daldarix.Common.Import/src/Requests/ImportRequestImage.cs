/*
 * Request to load and convert an image from Uri. The description shows only the file name taken
 * from that Uri, without its path.
 */
using System;

using Daldarix.Common.Base.General;

namespace Daldarix.Common.Import.Requests
{
    [Serializable]
    public class ImportRequestImage : ImportRequest
    {
        public Uri Uri { get; set; }
        public override string OperationDescription
        {
            get
            {
                var fileName = UriOperations.ExtractFilenameWithoutPath(Uri);
                return String.Format("Loading and converting image '{0}'", fileName);
            }
        }
    }
}
