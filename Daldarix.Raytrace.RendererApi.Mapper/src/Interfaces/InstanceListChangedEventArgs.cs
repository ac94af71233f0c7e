/*
 * Event data for a change to an instance list: the container data model, plus the instance and
 * decal as strings.
 */
using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    public class InstanceListChangedEventArgs : EventArgs
    {
        #region properties
        
        public IBaseDataModel Container { get; set; }
        public string Instance { get; set; }
        public string Decal { get; set; }
        
        #endregion
    }
}
