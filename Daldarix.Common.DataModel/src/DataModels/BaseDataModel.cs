/*
 * Base for serializable data models. It holds a Guid identity, a name and active/enabled flags,
 * and each setter raises a property-change notification. A model belongs to at most one data
 * provider: VerifyOwnership adopts the first non-null provider it is given and throws if a
 * different instance is offered later. Subclasses report what they point to by overriding
 * DataReferences and LinkReferences, which AllReferences joins in that order. They can also extend
 * Clone, which copies fields member by member and clears the provider on the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Services;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.LocalizationResources;

namespace Daldarix.Common.DataModel.DataModels {
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class BaseDataModel : BindableObject, IBaseDataModel, ICloneableWithGuids {
        /// <summary>
        /// Left out of binary serialization, so a deserialized model has no provider until the next
        /// VerifyOwnership call with a non-null provider sets one.
        /// </summary>
        [NonSerialized]
        private IDataProvider dataProvider;
        private string name;
        private bool active;
        private bool enabled;
        
        /// <summary>
        /// Every instance starts with a new random Guid; Clone keeps the source's value unless
        /// replaceGuid is true.
        /// </summary>
        private Guid guid = Guid.NewGuid();

        public BaseDataModel() {
            Name = string.Empty;
            Active = true;
            Enabled = true;
        }

        public void VerifyOwnership(IDataProvider expectedDataProvider) {
            if (expectedDataProvider == null) {
                return;
            }

            if (dataProvider == null) {
                dataProvider = expectedDataProvider;
                return;
            }
            
            // Compares by identity, not Equals, so two distinct provider objects always count as
            // different owners.
            if (!ReferenceEquals(dataProvider, expectedDataProvider)) {
                throw new Exception("Expected data provider doesn't match current dataProvider");
            }
        }

        [XmlIgnore]
        public IDataProvider DataProvider {
            get => dataProvider;
            set => dataProvider = value;
        }

        public Guid Guid {
            get { return guid; }
            set {
                // Only Guid skips the notification when the value is unchanged; Name, Active and
                // Enabled raise it on every assignment.
                if( guid == value )
                    return;
                guid = value;
                RaiseThisPropertyChanged("Guid");
            }
        }

        public string Name {
            get { return name; }
            set {
                name = value;
                RaiseThisPropertyChanged("Name");
            }
        }

        public bool Active {
            get { return active; }
            set {
                active = value;
                RaiseThisPropertyChanged("Active");
            }
        }

        public bool Enabled {
            get { return enabled; }
            set {
                enabled = value;
                RaiseThisPropertyChanged("Enabled");
            }
        }

        public IEnumerable<IBaseDataModel> AllReferences {
            get { return DataReferences.Concat(LinkReferences); }
        }
        
        public virtual IEnumerable<IBaseDataModel> DataReferences
        {
            get { yield break; }
        }

        public virtual IEnumerable<IBaseDataModel> LinkReferences
        {
            get { yield break; }
        }

        public virtual bool DataReferencesContains( IBaseDataModel dm ) {
            return DataReferences.Contains( dm );
        }

        public virtual void RewriteHiddenReferences( IDictionary<IBaseDataModel, IBaseDataModel> mapping )
        {
        }

        public virtual void RemoveHiddenReferences( IBaseDataModel baseDataModel ) {
        }

        public virtual object Clone( bool replaceGuid )
        {
            // MemberwiseClone copies fields shallowly, so reference-typed subclass fields stay
            // shared with the source unless an override replaces them.
            BaseDataModel clone = MemberwiseClone() as BaseDataModel;
            clone.UnHookAllHandlers();
            if( replaceGuid )
                clone.Guid = Guid.NewGuid();
            clone.DataProvider = null;
            return clone;
        }

        public override string ToString() {
            return Name + " [" + guid.ToString() + "]";
        }
    }
}
