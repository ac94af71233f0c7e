/*
 * Keeps every node mapper created for a document in one list and finds texture maps by document
 * texture, image conversion and, only when the conversion includes FullToneMap, tone-map data.
 * Each texture method first resolves an animation texture to its document texture through the
 * animation data provider, using the given texture when no mapping exists. A single default white
 * texture is built on first request and cached. Delete and destroy calls destroy the mappers,
 * remove them from the list and drop the cached white texture when it was among them.
 */
#region

using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using TextureMappingImageConversionToneMappingData = Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversionToneMappingData;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.DataModel.DataProvider;

#endregion

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class DocumentMapper : IDocumentMapper
    {
        private readonly IContext context;
        private IAnimationDataProvider animationDataProvider;
        private ITextureMapper defaultWhiteTexture;
        private readonly List<INodeMapper> allMaps = new List<INodeMapper>();

        public DocumentMapper(IContext context, IAnimationDataProvider animationDataProvider)
        {
            this.context = context;
            this.animationDataProvider = animationDataProvider;
        }

        public ICollection<INodeMapper> AllMaps { get { return allMaps; } }
        
        public ITextureMapper CreateTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction, bool isBackground = false)
        {
            // For example, an animation copy of a texture is replaced by its document texture, and
            // the animated counterpart is then looked up from that document texture.
            var docTexture = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(texture) ?? texture;
            var animatedTexture = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(docTexture);

            ITextureMapper map = context.Get<ITextureMapper>();
            map.MapTexture(docTexture, animatedTexture, conversion, toneMapData, transaction, isBackground);
            // Added without checking for an existing map with the same key; FindTextureMap returns
            // the first match in insertion order.
            allMaps.Add(map);
            return map;
        }

        public ITextureMapper FindTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData)
        {
            var docTexture = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(texture) ?? texture;
            var animatedTexture = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(docTexture);

            // Conversion must match exactly, while tone-map data is compared only when the
            // FullToneMap bit is set; two requests with the same texture and no FullToneMap but
            // different tone-map data find the same map.
            return allMaps.Find(nm => { return (nm is ITextureMapper && ((nm as ITextureMapper).TextureDataModel == docTexture) && ((nm as ITextureMapper).ImageConversion == conversion) && (((nm as ITextureMapper).ImageConversion & TextureMappingImageConversion.FullToneMap) != 0 ? (nm as ITextureMapper).ToneMapData.Equals(toneMapData) : true)); }) as ITextureMapper;
        }
         
        public void DeleteTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction)
        {
            var docTexture = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(texture) ?? texture;
            var animatedTexture = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(docTexture);

            ITextureMapper nodeToDelete = FindTextureMap(docTexture, conversion, toneMapData);
            if (nodeToDelete != null)
            {
                nodeToDelete.Destroy(transaction);
                allMaps.Remove(nodeToDelete);
            }
            // When the removed map was the cached white texture, the cache is cleared so the next
            // FindOrBuildDefaultWhiteTexture builds a new one.
            if (nodeToDelete == defaultWhiteTexture)
            {
                defaultWhiteTexture = null;
            }
        }

       

        /// <summary>
        /// Built on first request and then reused; it is also added to allMaps, so DestroyAll and
        /// DestroyAllMapsOfType reach it.
        /// </summary>
        public ITextureMapper FindOrBuildDefaultWhiteTexture(ITransactionApi transaction)
        {
            if (defaultWhiteTexture != null)
            {
                return defaultWhiteTexture;
            }

            defaultWhiteTexture = context.Get<ITextureMapper>();
            defaultWhiteTexture.MapDefaultWhiteTexture(transaction);
            allMaps.Add(defaultWhiteTexture);
            return defaultWhiteTexture;
        }
        
        public void DestroyAllMapsOfType<T>(ITransactionApi neuray)
        {
            // Iterates over a copy because removing from allMaps during a foreach over it would
            // throw InvalidOperationException.
            foreach (var map in new List<INodeMapper>(allMaps))
            {
                if (map is T)
                {
                    map.Destroy(neuray);
                    allMaps.Remove(map);
                }
            }

            // When T matches the white texture's type it was destroyed in the loop above, so the
            // cached reference is dropped.
            if (defaultWhiteTexture is T)
            {
                defaultWhiteTexture = null;
            }
        }

        public void DestroyAll(ITransactionApi neuray)
        {
            foreach (var map in allMaps)
            {
                map.Destroy(neuray);
            }

            // The cache is cleared along with the list so no destroyed white texture is handed out
            // later.
            defaultWhiteTexture = null;
            allMaps.Clear();
        }
    }
}
