/*
 * Declares a disposable binder whose Bind takes a view model, the property names that trigger a
 * thumbnail rebuild, dependency nodes and a default thumbnail tree type.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Thumbnails
{
    internal interface IBaseDataModelViewModelThumbnailBinder : IDisposable
    {
        void Bind(IBaseDataModelViewModel newBaseDataModelViewModel,
                  IEnumerable<string> propertyNamesToTriggerThumbnailRebuild,
                  IEnumerable<IBaseDataModel> dependencyNodes,
                  ModelTreeType defaultThumbnail);
    }
}
