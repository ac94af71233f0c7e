/*
 * Root contract for every data model: a Guid, name, active and enabled flags, and the owning data
 * provider, which VerifyOwnership checks against a given provider. Models report changes through
 * INotifyPropertyChanged and clone through ICloneableWithGuids.
 */
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IBaseDataModel : INotifyPropertyChanged, ICloneableWithGuids
    {
        void VerifyOwnership(IDataProvider dataProvider);
        IDataProvider DataProvider { get; }

        Guid Guid { get; }
        string Name { get; }
        bool Active { get; }
        bool Enabled { get; }

        /// <summary>
        /// References to other models come in three enumerations, all, data and link, with
        /// DataReferencesContains testing one model against the data references.
        /// </summary>
        IEnumerable<IBaseDataModel> AllReferences { get; }
        IEnumerable<IBaseDataModel> DataReferences { get; }
        IEnumerable<IBaseDataModel> LinkReferences { get; }

        bool DataReferencesContains(IBaseDataModel dm);

        /// <summary>
        /// RewriteHiddenReferences takes a dictionary keyed by model, while RemoveHiddenReferences
        /// takes the single model to drop.
        /// </summary>
        void RewriteHiddenReferences(IDictionary<IBaseDataModel, IBaseDataModel> mapping);
        void RemoveHiddenReferences(IBaseDataModel baseDataModel);
    }
}
