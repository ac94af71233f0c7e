/*
 * Tracks the node mappers created for a document and which texture maps each owner mapper uses.
 * allMaps holds the created maps, and _mapperToMappersMapping lists the texture maps registered to
 * each owner. UnRegisterMap destroys a map once no owner lists it. Textures are resolved from
 * animation to document data before mapping, and one default white texture is built on first
 * request and then shared.
 */
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;

using System.Linq;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class DocumentMapper : IDocumentMapper
    {
        /// <summary>
        /// Maps created here; the destroy paths remove maps from it and from every owner list.
        /// </summary>
        private readonly List<INodeMapper> allMaps = new List<INodeMapper>();

        /// <summary>
        /// Owner mapper to the texture maps it has registered; a map listed by any owner survives
        /// CheckAndDeleteUnmappedTextures.
        /// </summary>
        private readonly Dictionary<INodeMapper, List<INodeMapper>> _mapperToMappersMapping = new Dictionary<INodeMapper, List<INodeMapper>>();

        private readonly IContext context;
        private IAnimationDataProvider animationDataProvider; 
        public DocumentMapper(IContext context, IAnimationDataProvider animationDataProvider)
        {
            this.context = context;
            this.animationDataProvider = animationDataProvider;
        }

        public ICollection<INodeMapper> AllMaps
        {
            get { return allMaps; }
        }

        /// <summary>
        /// Cached shared texture; set back to null whenever that map is destroyed, so the next
        /// request builds a new one.
        /// </summary>
        ITextureMapper defaultWhiteTexture;

        public ITextureMapper CreateTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction, float gamma = 0.0f, bool isBackground = false)
        {
            // Uses the document texture when the given one maps to it, otherwise the given
            // texture; the world model is the animation-side counterpart of that document texture.
            IInventoryTextureDataModel animationDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(texture);

            if (animationDataModel == null)
            {
                animationDataModel = texture;
            }

            IInventoryTextureDataModel worldDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(animationDataModel);

            // Does not look for an existing map with the same key, so each call adds a new mapper
            // to allMaps; FindTextureMap is the lookup.
            ITextureMapper ret = context.Get<ITextureMapper>();
            ret.MapTexture(animationDataModel, worldDataModel, conversion, toneMapData, transaction, gamma, isBackground);
            allMaps.Add(ret);
            return ret;
        }

        public ITextureMapper FindTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData)
        {
            IInventoryTextureDataModel docTexture = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(texture);
            if (docTexture == null)
            {
                docTexture = texture;
            }

            IInventoryTextureDataModel worldDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(docTexture);
            // Matches on document texture and exact conversion flags; tone map data counts only
            // when ToneMapping is among the flags, so without it any toneMapData matches. Returns
            // null when nothing matches.
            return allMaps.Find(nm => nm is ITextureMapper && (nm as ITextureMapper).TextureDataModel == docTexture && (nm as ITextureMapper).ImageConversion == conversion && ((((nm as ITextureMapper).ImageConversion & TextureMappingImageConversion.ToneMapping) != 0) ? (nm as ITextureMapper).ToneMapData.Equals(toneMapData) : true)) as ITextureMapper;
        }

        public void DeleteTextureMap(IInventoryTextureDataModel texture, TextureMappingImageConversion conversion, TextureMappingImageConversionToneMappingData toneMapData, ITransactionApi transaction)
        {
            IInventoryTextureDataModel docTexture = animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(texture);
            if (docTexture == null)
            {
                docTexture = texture;
            }

            IInventoryTextureDataModel worldDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(docTexture);
            ITextureMapper texMapper = FindTextureMap(docTexture, conversion, toneMapData);
            
            if (texMapper != null)
            {
                // Also removed from every owner list, so no owner still lists a destroyed map.
                texMapper.Destroy(transaction);
                allMaps.Remove(texMapper);

                _mapperToMappersMapping.Values.ForEach(v => v.Remove(texMapper));
            }

            if (texMapper == defaultWhiteTexture)
                defaultWhiteTexture = null;
        }

        /// <summary>
        /// Returns the cached white texture when there is one, registering the caller as an owner;
        /// otherwise builds it with MapDefaultWhiteTexture and adds it to allMaps.
        /// </summary>
        public ITextureMapper FindOrBuildDefaultWhiteTexture(INodeMapper mapperToRegisterOn, ITransactionApi transaction)
        {
            if (defaultWhiteTexture != null)
            {
                RegisterMapper(mapperToRegisterOn, defaultWhiteTexture);
                return defaultWhiteTexture;
            }

            defaultWhiteTexture = context.Get<ITextureMapper>();
            defaultWhiteTexture.MapDefaultWhiteTexture(transaction);
            allMaps.Add(defaultWhiteTexture);

            // Registers the first requester. Later callers are registered when they receive the
            // cached texture, so it stays alive while any of them uses it.
            RegisterMapper(mapperToRegisterOn, defaultWhiteTexture);

            return defaultWhiteTexture;
        }

        public ITextureMapper FindOrBuildDefaultFullWhiteTexture(INodeMapper mapperToRegisterOn, ITransactionApi transaction, Int2 resolution)
        {
            // Shares the cache with FindOrBuildDefaultWhiteTexture: once either has built the
            // texture, that one is returned here and resolution is not used.
            if (defaultWhiteTexture != null)
            {
                RegisterMapper(mapperToRegisterOn, defaultWhiteTexture);
                return defaultWhiteTexture;
            }

            defaultWhiteTexture = context.Get<ITextureMapper>();
            defaultWhiteTexture.MapDefaultFullWhiteTexture(transaction, resolution);
            allMaps.Add(defaultWhiteTexture);

            RegisterMapper(mapperToRegisterOn, defaultWhiteTexture);

            return defaultWhiteTexture;
        }

        public void RegisterMapper(INodeMapper mapperToRegisterOn, ITextureMapper mapToRegister)
        {
            // Owner lists are created on first registration; a map already listed for the owner is
            // not added twice.
            if (!_mapperToMappersMapping.ContainsKey(mapperToRegisterOn))
                _mapperToMappersMapping.Add(mapperToRegisterOn, new List<INodeMapper>());

            if (!_mapperToMappersMapping[mapperToRegisterOn].Contains(mapToRegister))
                _mapperToMappersMapping[mapperToRegisterOn].Add(mapToRegister);
        }

        /// <summary>
        /// Unregistering frees the map passed in once no owner references it. Other maps, such as
        /// one created for a mapper that has not registered it yet, are left alone.
        /// </summary>
        public void UnRegisterMap(ITransactionApi transaction, INodeMapper mapperToUnRegisterOn, ITextureMapper mapToUnRegister)
        {
            // An unknown owner or map is skipped, but the check below still runs, so a map no
            // owner lists is destroyed anyway.
            if (_mapperToMappersMapping.ContainsKey(mapperToUnRegisterOn))
            {
                if (_mapperToMappersMapping[mapperToUnRegisterOn].Contains(mapToUnRegister))
                    _mapperToMappersMapping[mapperToUnRegisterOn].Remove(mapToUnRegister);
            }

            CheckAndDeleteUnmappedTextures(transaction, mapToUnRegister);
        }

        public void DestroyAllMapsOfType<T>(ITransactionApi trans)
        {
            // Iterates a copy because matching maps are removed from allMaps inside the loop.
            foreach (var map in (new List<INodeMapper>(allMaps)))
            {
                if (map is T)
                {
                    map.Destroy(trans);
                    allMaps.Remove(map);

                    _mapperToMappersMapping.Values.ForEach(v => v.Remove(map));
                }
            }

            // A cached texture of type T was destroyed in the loop, since it sits in allMaps, so
            // the cache is cleared.
            if (defaultWhiteTexture is T)
            {
                defaultWhiteTexture = null;
            }
        }

        /// <summary>
        /// Destroys every map, then empties both collections and the cache, leaving no owner
        /// registrations behind.
        /// </summary>
        public void DestroyAll(ITransactionApi trans)
        {
            foreach (var map in allMaps)
            {
                map.Destroy(trans);
            }

            defaultWhiteTexture = null;

            allMaps.Clear();
            _mapperToMappersMapping.Clear();
        }

        #region Helpers

        /// <summary>
        /// Destroys the unregistered map if it is in allMaps and no owner lists it any more.
        /// </summary>
        private void CheckAndDeleteUnmappedTextures(ITransactionApi transaction, INodeMapper unregisteredMap)
        {
            // Except drops the candidate when any owner lists it, so the result holds zero or one
            // map.
            var mapsInUse = AllMaps.Where(map => _mapperToMappersMapping.Values.Any(v => v.Contains(map)));
            var mapsNotInUse = AllMaps.Where(map => map == unregisteredMap).Except(mapsInUse);

            if (mapsNotInUse.Any())
            {
                // ToList materializes the deferred query first, because it reads allMaps, which
                // the loop modifies.
                foreach (var nm in mapsNotInUse.ToList())
                {
                    nm.Destroy(transaction);
                    allMaps.Remove(nm);

                    if(defaultWhiteTexture == nm)
                        defaultWhiteTexture = null;
                }
            }
        }

        #endregion
    }
}
