/*
 * Removes duplicate materials and textures from the project inventory. Each public method gives
 * Unify a likeness test. Unify walks the inventory list in order and keeps the first item of each
 * alike group. For every later duplicate, Redirect moves each reference from the duplicate to its
 * keeper before Unify takes the duplicate out of the inventory. All edits go through the changer
 * inside one composite command.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.DataModel.Material
{
    public class MaterialManager : IMaterialManager
    {
        /// <summary>
        /// Built once and shared, because creating an XmlSerializer for a type is costly; it turns
        /// materials into XML text so they can be compared by value.
        /// </summary>
        private static readonly XmlSerializer UserMaterialSerializer = new XmlSerializer(typeof(UserMaterial));

        private readonly IChanger changer;
        private readonly IDataProvider dataProvider;

        public MaterialManager(IChanger changer, IDataProvider dataProvider)
        {
            this.changer = changer;
            this.dataProvider = dataProvider;
        }

        public void UnifyIdenticalMaterials()
        {
            var inventory = dataProvider.Project.Inventory;
            // Two materials are alike only when their runtime types match, their materials
            // serialize to identical XML, and their reference and texture operation lists hold
            // equal items in the same order.
            Unify(inventory.Materials.ToList(), "Materials", (a, b) =>
                a.GetType() == b.GetType()
                && Serialize(a.Material) == Serialize(b.Material)
                && a.AllReferences.SequenceEqual(b.AllReferences)
                && a.TextureOperationsList.SequenceEqual(b.TextureOperationsList));
        }

        public void UnifyIdenticalTextures()
        {
            var inventory = dataProvider.Project.Inventory;
            // Textures are alike when their types match, they show the same image, and their
            // usage, settings and operations are equal.
            Unify(inventory.Textures.ToList(), "Textures", (a, b) =>
                a.GetType() == b.GetType()
                && SameImage(a.AssetHandle, b.AssetHandle)
                && a.TextureUsage == b.TextureUsage
                && Equals(a.TextureSettings, b.TextureSettings)
                && Equals(a.TextureOperations, b.TextureOperations));
        }

        /// <summary>
        /// The first of each group of alike items is kept, in inventory order.
        /// </summary>
        private void Unify<T>(IList<T> items, string inventoryProperty, System.Func<T, T, bool> alike) where T : class, IBaseDataModel
        {
            var inventory = dataProvider.Project.Inventory;
            var kept = new List<T>();
            // Every redirect and removal made in the loop goes into this one composite command.
            using (changer.BeginCompositeCommand())
            {
                foreach (var item in items)
                {
                    // Each item is checked against every keeper so far, so the cost grows with
                    // items times keepers; the earliest alike keeper wins.
                    var keeper = kept.FirstOrDefault(k => alike(k, item));
                    if (keeper == null)
                    {
                        kept.Add(item);
                        continue;
                    }

                    // References are moved first; the duplicate then leaves the inventory, which
                    // Redirect skips on purpose.
                    Redirect(item, keeper);
                    changer.RemoveReference(inventory, inventoryProperty, item);
                }
            }
        }

        /// <summary>
        /// Everything in the project that points at the duplicate points at the keeper instead.
        /// </summary>
        private void Redirect(IBaseDataModel duplicate, IBaseDataModel keeper)
        {
            var inventory = dataProvider.Project.Inventory;
            // Distinct visits a referrer once even if it points at the duplicate several times.
            // ToList takes a snapshot, because the changes below alter who points at what.
            foreach (var referrer in dataProvider.Project.WhoPointsAt(duplicate).Distinct().Where(r => r != inventory).ToList())
            {
                foreach (var property in referrer.PropertiesThatPointAt(duplicate).ToList())
                {
                    changer.ChangeProperty(referrer, property, keeper);
                }

                foreach (var property in referrer.EnumerablePropertiesThatPointAt(duplicate).ToList())
                {
                    changer.RemoveReference(referrer, property, duplicate);
                    // Avoids a second copy of the keeper in a collection that already held both
                    // items, e.g. a list [dup, keeper] becomes [keeper].
                    if (!referrer.EnumerablePropertiesThatPointAt(keeper).Contains(property))
                    {
                        changer.AddReference(referrer, property, keeper);
                    }
                }

                // Catches references not exposed as properties, using a one-entry map from
                // duplicate to keeper.
                referrer.RewriteHiddenReferences(new Dictionary<IBaseDataModel, IBaseDataModel> { { duplicate, keeper } });
            }
        }

        private static bool SameImage(IAssetHandle a, IAssetHandle b)
        {
            if (a is UriImageHandle uriA && b is UriImageHandle uriB)
            {
                // URI images match by URI value; two handles that both have a null URI count as
                // different images.
                return uriA.Uri != null && uriA.Uri.Equals(uriB.Uri);
            }

            return Equals(a, b);
        }

        private static string Serialize(UserMaterial material)
        {
            if (material == null)
            {
                // Null serializes to null, so two materials that are both null compare equal in
                // the likeness test.
                return null;
            }

            using (var writer = new StringWriter())
            {
                UserMaterialSerializer.Serialize(writer, material);
                return writer.ToString();
            }
        }
    }
}
