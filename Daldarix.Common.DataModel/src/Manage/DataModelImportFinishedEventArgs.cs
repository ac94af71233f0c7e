/*
 * Event data for a finished data model import, carrying the resulting set and a failure flag.
 */
using Daldarix.Common.DataModel.DataModels;
using System;

namespace Daldarix.Common.DataModel.Manage
{
    public class DataModelImportFinishedEventArgs : EventArgs
    {
        public DataModelSet DataModelSet { get; set; }
        public bool ImportFailed { get; set; }
    }
}
