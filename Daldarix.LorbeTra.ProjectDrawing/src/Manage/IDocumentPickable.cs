using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
    /// <summary>
    /// The document pickable provides a wrapper around a data model and its original picking data.
    /// </summary>
    public interface IDocumentPickable : IPickable
    {
        /// <summary>
        /// Data model this pick resolved to, wrapped together with the underlying picking data.
        /// </summary>
        IBaseDataModel DataModel { get; }
    }
}
