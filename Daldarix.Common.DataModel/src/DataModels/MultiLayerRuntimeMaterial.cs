/*
 * Holds a user material built from stacked layers: materialSequence, blendSequence and
 * destinationBlend are used as parallel lists, where index x of each describes one layer. The
 * material reports itself as transparent and black, reports that it cannot use diffuse, specular,
 * bump or transparency maps, and returns an empty MaterialDescription as its hash. Clone and the
 * two Map methods all start from base.Clone and then give the copy fresh lists with the same blend
 * entries; the Map methods also pass each layer material through the animation data provider.
 * RewriteHiddenReferences and RemoveHiddenReferences keep the layer materials in step when other
 * data models are replaced or removed.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class MultiLayerRuntimeMaterial : UserMaterial, IDataProviderAware
    {
        /// <summary>
        /// Layer materials; RemoveHiddenReferences removes the same index from blendSequence and
        /// destinationBlend, so all three lists are expected to have the same length.
        /// </summary>
        private List<IInventoryMaterialDataModel> materialSequence = new List<IInventoryMaterialDataModel>();
        private List<BlendOperation> blendSequence = new List<BlendOperation>();
        private List<Blend> destinationBlend = new List<Blend>();

        public event CollectionChangedEventHandler OnCollectionChanged;
        public delegate void CollectionChangedEventHandler(object sender, EventArgs e);

        public override string MaterialType
        {
            get
            {
                return "Multi Layer";
            }
        }

        #region Properties
        #region Material Inputs
        /// <summary>
        /// Multi-Layer textures to read off
        /// </summary>
        public List<IInventoryMaterialDataModel> MaterialSequence
        {
            get { return materialSequence; }
            set { materialSequence = value; }
        }

        /// <summary>
        /// Operations to perform
        /// </summary>
        public List<BlendOperation> BlendSequence
        {
            get { return blendSequence; }
            set { blendSequence = value; }
        }

        /// <summary>
        /// Destination Blends
        /// </summary>
        public List<Blend> DestinationBlend
        {
            get { return destinationBlend; }
            set { destinationBlend = value; }
        }

        #endregion Material Inputs

        #endregion Properties

        #region Constructor(s)

        public MultiLayerRuntimeMaterial() : base()
        {
        }

        #endregion Constructor(s)

        #region UserMaterial Overrides

        public override MaterialDescription GenerateMaterialHash()
        {
            // A new default MaterialDescription; no layer, blend or color information goes into
            // it.
            return new MaterialDescription();
        }

        public override bool IsTransparent()
        {
            return true;
        }

        public override Color4F GetPrimaryColoring()
        {
            return Color4F.Black;
        }

        public override string ToString()
        {
            return "Multi-Layer Material";
        }

        #endregion UserMaterial Overrides

        #region UserMaterial Specifies
        #region Used Material Features
        public override bool CanUseDiffuseSurfaceMap()
        {
            return false;
        }
        public override bool CanUseSpecularSurfaceMap()
        {
            return false;
        }
        public override bool CanUseBumpMap()
        {
            return false;
        }
        public override bool CanUseTransparencyMap()
        {
            return false;
        }
        #endregion Used Material Features

        #endregion UserMaterial Specifies

        #region ICloneable

        public override object Clone()
        {
           MultiLayerRuntimeMaterial mdm = base.Clone() as MultiLayerRuntimeMaterial;
            // Fresh lists stop the copy from sharing list objects with the original, but the
            // entries are added as they are, so layer materials point at the same objects. A null
            // source list becomes an empty list on the copy.
            mdm.blendSequence = new List<BlendOperation>();
            if (blendSequence != null)
            {
                mdm.blendSequence.AddRange(blendSequence);
            }
            mdm.destinationBlend = new List<Blend>();
            if (destinationBlend != null)
            {
                mdm.destinationBlend.AddRange(destinationBlend);
            }
            mdm.materialSequence = new List<IInventoryMaterialDataModel>();
            if (materialSequence != null)
            {
                mdm.materialSequence.AddRange(materialSequence);
            }
            return mdm;
        }

        #endregion ICloneable

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if(!(obj is MultiLayerRuntimeMaterial))
                return false;

            MultiLayerRuntimeMaterial umat = (MultiLayerRuntimeMaterial)obj;
            // Once the type check passes, equality is identity: two distinct instances with
            // identical layers are not equal.
            return ReferenceEquals(this, umat);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Replaces, in place and at the same index, each layer material that appears as a key in
        /// mapping with its mapped value; null entries and unmapped materials stay. The cast
        /// requires every mapped value used here to be an IInventoryMaterialDataModel.
        /// </summary>
        public void RewriteHiddenReferences(IDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            for(int x=0; x<materialSequence.Count; x++)
            {
                if(materialSequence[x] != null && mapping.ContainsKey(materialSequence[x]))
                {
                    materialSequence[x] = (IInventoryMaterialDataModel)mapping[materialSequence[x]];
                }
            }
        }

        /// <summary>
        /// Compares by reference and removes only the first layer that holds baseDataModel. It also
        /// drops the blend operation and destination blend at that same index, so the lists stay
        /// aligned. For example, removing the material at index 1 of three layers leaves two
        /// layers, and the former index 2 entries move to index 1.
        /// </summary>
        public void RemoveHiddenReferences(IBaseDataModel baseDataModel)
        {
            for(int x=0; x<materialSequence.Count; x++)
            {
                if(materialSequence[x] == baseDataModel)
                {
                    materialSequence.RemoveAt(x);
                    destinationBlend.RemoveAt(x);
                    blendSequence.RemoveAt(x);
                    break;
                }
            }
            // Subscribers get null EventArgs, and they are notified whether or not a layer was
            // removed.
            OnCollectionChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Builds a copy for the animation side. Blend lists are copied as they are, and each layer
        /// material is replaced by the provider's document-to-animation mapping, keeping order and
        /// count. It calls UserMaterial's Clone directly rather than this class's Clone override.
        /// </summary>
        public object MapDocumentToAnimation(IAnimationDataProvider animationDataProvider)
        {
            MultiLayerRuntimeMaterial mdm = base.Clone() as MultiLayerRuntimeMaterial;
            mdm.blendSequence = new List<BlendOperation>();
            if(blendSequence != null)
            {
                mdm.blendSequence.AddRange(blendSequence);
            }
            mdm.destinationBlend = new List<Blend>();
            if(destinationBlend != null)
            {
                mdm.destinationBlend.AddRange(destinationBlend);
            }
            mdm.materialSequence = new List<IInventoryMaterialDataModel>();
            if(materialSequence != null)
            {
                foreach(IInventoryMaterialDataModel idm in materialSequence)
                {
                    mdm.materialSequence.Add(animationDataProvider.GetMappedDataModelDocumentToAnimation(idm));
                }
            }
            return mdm;
        }

        /// <summary>
        /// Mirror of MapDocumentToAnimation that uses the animation-to-document mapping; in both
        /// directions the source object is left unchanged.
        /// </summary>
        public object MapAnimationToDocument(IAnimationDataProvider animationDataProvider)
        {
            MultiLayerRuntimeMaterial mdm = base.Clone() as MultiLayerRuntimeMaterial;
            mdm.blendSequence = new List<BlendOperation>();
            if (blendSequence != null)
            {
                mdm.blendSequence.AddRange(blendSequence);
            }
            mdm.destinationBlend = new List<Blend>();
            if (destinationBlend != null)
            {
                mdm.destinationBlend.AddRange(destinationBlend);
            }
            mdm.materialSequence = new List<IInventoryMaterialDataModel>();
            if (materialSequence != null)
            {
                foreach (IInventoryMaterialDataModel idm in materialSequence)
                {
                    mdm.materialSequence.Add(animationDataProvider.GetMappedDataModelAnimationToDocument(idm));
                }
            }
            return mdm;
        }
    }
}
