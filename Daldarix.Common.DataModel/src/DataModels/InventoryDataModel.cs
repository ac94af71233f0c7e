/*
 * Keeps an inventory of materials, textures and parts in three observable lists, plus a hash set
 * of all their entries so membership checks need not walk the lists. Each list's CollectionChanged
 * event feeds InventoryChanged, which updates the set according to the kind of change. The
 * constructor and Clone both attach this handler; without it, DataReferencesContains would fall
 * out of step with the lists. DataReferences enumerates materials, then textures, then parts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class InventoryDataModel : BaseDataModel, IInventoryDataModel
    {
        private ObservableList<IInventoryMaterialDataModel> materials = new ObservableList<IInventoryMaterialDataModel>();
        private ObservableList<IInventoryTextureDataModel> textures = new ObservableList<IInventoryTextureDataModel>();
        private ObservableList<IInventoryPartDataModel> parts = new ObservableList<IInventoryPartDataModel>();
        /// <summary>
        /// Mirror of the union of all three lists, kept current by InventoryChanged; an item held
        /// in two lists appears in it once.
        /// </summary>
        private HashSet<IBaseDataModel> dataReferencesCache = new HashSet<IBaseDataModel>();

        public InventoryDataModel()
        {
            // Field initialisers have already created the lists, so the handler can be attached
            // here, and every AddMaterial, AddTexture or AddPart call then reaches the cache.
            materials.CollectionChanged += InventoryChanged;
            textures.CollectionChanged += InventoryChanged;
            parts.CollectionChanged += InventoryChanged;
        }

        public override object Clone(bool replaceGuid)
        {
            var result = (InventoryDataModel)base.Clone(replaceGuid);
            // Fresh list objects filled with the original's items, and a fresh cache filled with
            // the original's cache entries.
            result.materials = new ObservableList<IInventoryMaterialDataModel>(materials);
            result.textures = new ObservableList<IInventoryTextureDataModel>(textures);
            result.parts = new ObservableList<IInventoryPartDataModel>(parts);
            result.dataReferencesCache = new HashSet<IBaseDataModel>(dataReferencesCache);
            // The fresh lists have no subscribers yet, so the copy's own InventoryChanged is
            // attached; otherwise its cache would stop tracking its lists.
            result.materials.CollectionChanged += result.InventoryChanged;
            result.textures.CollectionChanged += result.InventoryChanged;
            result.parts.CollectionChanged += result.InventoryChanged;
            return result;
        }

        #region IInventoryDataModel Members

        public IObservableEnumerable<IInventoryMaterialDataModel> Materials { get { return materials; } }

        public void AddMaterial(IInventoryMaterialDataModel material)
        {
            materials.Add(material);
        }

        public IObservableEnumerable<IInventoryTextureDataModel> Textures { get { return textures; } }

        public void AddTexture(IInventoryTextureDataModel texture)
        {
            textures.Add(texture);
        }

        public IObservableEnumerable<IInventoryPartDataModel> Parts { get { return parts; } }

        public void AddPart(IInventoryPartDataModel part)
        {
            parts.Add(part);
        }

        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                foreach (var item in Materials)
                {
                    yield return item;
                }

                foreach (var item in Textures)
                {
                    yield return item;
                }

                foreach (var item in Parts)
                {
                    yield return item;
                }
            }
        }

        #endregion
        /// <summary>
        /// A set lookup instead of enumerating DataReferences; after AddTexture(t), this returns
        /// true for t without scanning materials or parts.
        /// </summary>
        public override bool DataReferencesContains(IBaseDataModel dm)
        {
            return dataReferencesCache.Contains(dm);
        }

        private void InventoryChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Add unions the new items in, Replace swaps old items for new ones, Remove drops
                // the old items, and Move only reorders a list, so the set is left alone.
                case NotifyCollectionChangedAction.Add:
                    dataReferencesCache.UnionWith(e.NewItems.Cast<IBaseDataModel>());
                    break;
                case NotifyCollectionChangedAction.Replace:
                    dataReferencesCache.ExceptWith(e.OldItems.Cast<IBaseDataModel>());
                    dataReferencesCache.UnionWith(e.NewItems.Cast<IBaseDataModel>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    dataReferencesCache.ExceptWith(e.OldItems.Cast<IBaseDataModel>());
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                // Reset carries no item lists, so the set is cleared and rebuilt from all three
                // lists.
                case NotifyCollectionChangedAction.Reset:
                    dataReferencesCache.Clear();
                    dataReferencesCache.UnionWith(materials);
                    dataReferencesCache.UnionWith(textures);
                    dataReferencesCache.UnionWith(parts);
                    break;
                // Any other action value throws ArgumentException, with the event args in the
                // message.
                default:
                    throw new ArgumentException("Unknown NotifyCollectionChangedEventArgs:" + e);
            }
        }
    }
}
