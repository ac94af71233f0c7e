/*
 * Event data naming the container model, the instance and the decal involved in an instance list
 * change.
 */
using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    public class InstanceListChangedEventArgs : EventArgs
    {
        public IBaseDataModel Container { get; set; }
        public string Instance { get; set; }
        public string Decal { get; set; }
    }
}
