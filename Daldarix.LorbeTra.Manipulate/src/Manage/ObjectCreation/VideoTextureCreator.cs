/*
 * Turns either a folder of still images or a single video file into a video texture decal and adds
 * it to the current model set's decals. Callers set the public properties first (IsImageSequence,
 * OutputFrameFolder or VideoLocation and VideoExtension, VideoName, SelectedFPS), and
 * CreateInternal then reads them to pick a path. The image-sequence path filters and sorts the
 * frame files, builds a texture per frame through CreateTextureAssets and keeps each frame's
 * construction info. The video path asks the FFmpeg decoder plugin for size, rate, duration and
 * one pixel buffer, and builds a single texture from it. Both paths scale the decal projection by
 * the texture's aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Image.MovieReader;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Nodes;
using Daldarix.Exchange.FFmpeg;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    /// <summary>
    /// Creator of decal models whose result is either a VideoTextureDataModel or null, unless a
    /// step throws.
    /// </summary>
    internal class VideoTextureCreator : StagedNodeCreator<IDecalDataModel>
    {
        private readonly IContext _context;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IAssetAccessor assetAccessor;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IUserFolders userFolders;
        private readonly IProgressManager progressManager;
        private readonly INotifications notifications;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IUndoRedoManager undoRedoManager;
        /// <summary>
        /// Source of the FFmpeg decoder used by the video-file path; only its Plugin property is
        /// read.
        /// </summary>
        private readonly IMiscPluginManager<IFFmpegDecoder> _fFmpegDecoderManager;

        /// <summary>
        /// Folder the image-sequence path scans for frames; the same value is stored on the model
        /// as FramesLocation.
        /// </summary>
        public string OutputFrameFolder { get; set; } = string.Empty;
        /// <summary>
        /// Copied onto the model by the video-file path only; it plays no part in choosing which
        /// path runs.
        /// </summary>
        public string VideoExtension { get; set; } = string.Empty;
        /// <summary>
        /// Path of the video file; when no file exists there, the video-file path returns null
        /// before opening a progress job.
        /// </summary>
        public string VideoLocation { get; set; } = string.Empty;
        string _videoName = string.Empty;
        /// <summary>
        /// Frame rate given to image-sequence decals; the video-file path ignores it and takes the
        /// rate the decoder reports.
        /// </summary>
        public float SelectedFPS { get; set; } = 5.0f;

        /// <summary>
        /// Extensions, with leading dot, accepted as frame files; a file whose extension is not
        /// listed, or that has none, is skipped.
        /// </summary>
        private readonly string[] _decalSupportedExtensions ={ ".psd", ".bmp", ".dds", ".gif", ".hdr", ".jpeg", 
                                                                 ".jpg", ".png", ".exr", ".tga", ".tiff", ".tif",  
                                                                 ".sgi", ".rgb", ".rgba", ".bw" };

        /// <summary>
        /// Only objectNameManager, projectSelection and projectCurrents go to the base class; every
        /// other dependency is kept in a field.
        /// </summary>
        public VideoTextureCreator(IContext context,
            IObjectNameManager objectNameManager,
            IProjectSelection projectSelection, 
            IFileDialogManager fileDialogManager,
            IProjectDocumentHelpers projectDocumentHelpers,
            IProjectCurrents projectCurrents,
            IAssetAccessor assetAccessor,
            IUserFolders userFolders,
            IProgressManager progressManager,
            INotifications notifications,
            IUndoRedoDataProvider undoRedoDataProvider,
            IAnimationDataProvider animationDataProvider,
            IUndoRedoManager undoRedoManager,
            IMiscPluginManager<IFFmpegDecoder> ffmpegDecoderManager) 
            : base(objectNameManager, projectSelection, projectCurrents)
        {
            _context = context;
            this.fileDialogManager = fileDialogManager;
            this.assetAccessor = assetAccessor;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.animationDataProvider = animationDataProvider;
            this.userFolders = userFolders;
            this.progressManager = progressManager;
            this.notifications = notifications;
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.undoRedoManager = undoRedoManager;
            _fFmpegDecoderManager = ffmpegDecoderManager;
        }

        /// <summary>
        /// Chooses the path CreateInternal takes and is also recorded on the resulting model.
        /// </summary>
        public bool IsImageSequence { get; set; }

        public string VideoName
        {
            get => _videoName;
            // Only the empty string is skipped, so the previous name stays; any other value, null
            // included, is passed to AutoLabel with VideoTextureDataModel, and its result is
            // stored, so reading the property back may not return the assigned value.
            set
            {
                if (value != string.Empty) {
                    _videoName = AutoLabel(typeof(VideoTextureDataModel), value);
                }
            }
        }

        /// <summary>
        /// Returns null when the chosen path produces no texture or, for a video, when the file is
        /// missing; the image-sequence path throws instead when the folder holds no usable frames.
        /// </summary>
        protected override IDecalDataModel CreateInternal()
        {
            if (IsImageSequence) {
                return CreateVideoFromImageSequence();
            }
            else {
                return CreateVideoFromVideo();
            }
        }

        protected override IDecalDataModel CreateInternalWithPath(string pathIn)
        {
            throw new NotImplementedException("CreateInternalWithPath not implemented for VideoTextureCreator");
        }

        /// <summary>
        /// The new decal's SortIndex is the decal count read before it is added, so it follows the
        /// existing ones: with three decals present it gets 3. The cast throws InvalidCastException
        /// for a model that is not a DecalDataModel.
        /// </summary>
        protected override void AddToDocument(IDecalDataModel dataModel, IChanger changer)
        {
            int sortIndex = projectCurrents.CurrentModelSet.Decals.Count();
            ((DecalDataModel)dataModel).SortIndex = sortIndex;
            changer.AddReference(projectCurrents.CurrentModelSet, "Decals", dataModel);
        }

        /// <summary>
        /// OutputFrameFolder must name an existing folder, since Directory.GetFiles throws
        /// otherwise.
        /// </summary>
        private IDecalDataModel CreateVideoFromImageSequence()
        {
            IInventoryTextureDataModel texture = null;
            List<InventoryTextureNode> framesTextureInfoDictionary = new List<InventoryTextureNode>();

            using (IProgressState progressState = progressManager.CreateJob(ManipulateResource.VT_Preparing_Texture_Assets_ProgressState, ProgressCategories.UI))
            {
                // Only the extension is checked, ignoring case, so files ending in ".PNG" or
                // ".JPG" are included.
                string[] fileStrings =
                  (from file in Directory.GetFiles(OutputFrameFolder)
                   where _decalSupportedExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)
                   select file)
                  .ToArray();

                // An empty folder, or one with no listed extensions, is reported as an exception
                // rather than a null result.
                if (fileStrings.Length == 0) {
                    throw new ApplicationException("No image files to create video decal");
                }

                // The sorted order becomes the frame order: Files and FramesTextureInfoDictionary
                // both follow it, and its middle entry later supplies the decal texture and the
                // transparency check.
                Array.Sort(fileStrings, new GenericAlphaNumericComparer<string>());
                // Fills both ref arguments; texture ends up as the frame texture built from the
                // middle frame.
                CreateTextureAssets(fileStrings, progressState, ref texture, ref framesTextureInfoDictionary);

                if (texture == null) {
                    Log.Error("Either texture file not created or file path not found");
                    return null;
                }

                VideoTextureDataModel dataModel = new VideoTextureDataModel {
                    Name = _videoName,
                    Texture = texture,
                    BumpMapDecal = false,
                    LockDecalAspectRatio = true,
                    FPS = SelectedFPS,
                    FramesLocation = OutputFrameFolder,
                    Files = fileStrings,
                    IsImageSequence = IsImageSequence,
                    FramesTextureInfoDictionary = framesTextureInfoDictionary
                };

                // Only a TextureWrapper asset supplies an aspect ratio; otherwise the model's
                // default projection is kept. The Z axis is divided by the ratio, so a ratio of 2
                // shrinks it to 0.5.
                var asset = assetAccessor.GetAsset(texture) as TextureWrapper;
                if (asset != null) {
                    float aspectRatio = asset.AspectRatio;
                    dataModel.LocalSpaceProjection = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis / aspectRatio, Float3.Origin);
                }

                // Transparency is sampled from the middle file only, the same index
                // CreateTextureAssets uses; with 7 files that is index 3, and an alpha result
                // there gives the whole decal an alpha mask.
                if (dataModel.Texture.HasTransparency(fileStrings[fileStrings.Length / 2])) {
                    dataModel.DecalImageMaskType = DecalMaskType.Alpha;
                }

                return dataModel;
            }
        }

        private IDecalDataModel CreateVideoFromVideo()
        {
            if (!File.Exists(VideoLocation)) {
                return null;
            }

            using (IProgressState progressState = progressManager.CreateJob(ManipulateResource.VT_Preparing_Texture_Assets_ProgressState, ProgressCategories.UI))
            {
                IInventoryTextureDataModel texture = null;
                VideoInfostrct videoInfo = new VideoInfostrct();

                using (progressState.CreateTask(0.2f, ManipulateResource.VT_Extracting_Frames_ProgressState))
                {
                    // Fills videoInfo by ref with the width, height, rate and duration read below,
                    // and returns the pixel buffer that becomes the decal's only texture.
                    _fFmpegDecoderManager.Plugin.GetVideoInformation(VideoLocation, ref videoInfo, out var pixelBuffer);

                    // No conversion happens here; the decoder's buffer is tagged ARGB8 at the
                    // reported width and height as it stands.
                    var imageBuffer = new ImageBuffer {
                        Format = ImageBufferFormat.ARGB8,
                        Width = videoInfo.Width,
                        Height = videoInfo.Height,
                        PixelData = pixelBuffer
                    };

                    var image = new Image {
                        PrimaryImageBuffer = imageBuffer
                    };

                    // The texture is labelled with _videoName, the same name the decal gets.
                    texture = projectDocumentHelpers.BuildTexturefromPixelDataModel(image, _videoName, true);
                }

                // A missing texture is logged and turned into a null result rather than an
                // exception, unlike an empty frame folder.
                if (texture == null) {
                    Log.Error("Failed FFmpeg decoder wrapper");
                    return null;
                }

                // Unlike the image-sequence model, this one leaves Files, FramesLocation and
                // FramesTextureInfoDictionary unset and records the source file with its size,
                // rate and duration; Convert.ToSingle turns the decoder's values into float.
                VideoTextureDataModel dataModel = new VideoTextureDataModel {
                    Name = _videoName,
                    Texture = texture,
                    BumpMapDecal = false,
                    LockDecalAspectRatio = true,
                    FPS = Convert.ToSingle(videoInfo.FPS),
                    Duration = Convert.ToSingle(videoInfo.Duration),
                    IsImageSequence = IsImageSequence,
                    VideoExtension = VideoExtension,
                    VideoLocation = VideoLocation,
                    Width = videoInfo.Width,
                    Height = videoInfo.Height
                };

                // Same aspect-ratio scaling of the projection as the image-sequence path.
                var asset = assetAccessor.GetAsset(texture) as TextureWrapper;
                if (asset != null) {
                    float aspectRatio = asset.AspectRatio;
                    dataModel.LocalSpaceProjection = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis / aspectRatio, Float3.Origin);
                }
                return dataModel;
            }
        }

        private IDecalDataModel CreateVideoDecal()
        {
            IInventoryTextureDataModel texture = null;
            List<InventoryTextureNode> framesTextureInfoDictionary = new List<InventoryTextureNode>();
            VideoInfostrct videoInfo = new VideoInfostrct();

            string[] validVideoExtensions = { ".mp4", ".avi", ".y4m" };
            VideoTextureDataModel dataModel = new VideoTextureDataModel();

            using (IProgressState progressState = progressManager.CreateJob(ManipulateResource.VT_Preparing_Texture_Assets_ProgressState, ProgressCategories.UI))
            {
                using (progressState.CreateTask(0.2f, ManipulateResource.VT_Extracting_Frames_ProgressState))
                {
                    if (validVideoExtensions.Contains(VideoExtension)) {
                        _fFmpegDecoderManager.Plugin.GetVideoInformation(VideoLocation, ref videoInfo, out var pixelBuffer);
                        var imageBuffer = new ImageBuffer {
                            Format = ImageBufferFormat.ARGB8,
                            Width = videoInfo.Width,
                            Height = videoInfo.Height,
                            PixelData = pixelBuffer
                        };
                        var image = new Image {
                            PrimaryImageBuffer = imageBuffer
                        };
                        texture = projectDocumentHelpers.BuildTexturefromPixelDataModel(image, _videoName, true);
                    }
                    else {
                        OutputFrameFolder = Path.Combine(
                            undoRedoDataProvider.ProjectDataStore.AssetStore.DirectoryPath,
                            "VideoTextures\\VideoFrames",
                            dataModel.Guid.ToString());

                        MovieDecoder decoder = new MovieDecoder();
                        float FPS = 5.0f;

                        decoder.MovieToFrames(VideoLocation, _videoName, OutputFrameFolder, ref FPS);
                        SelectedFPS = FPS;
                    }
                }

                string[] fileStrings = new string[0];
                if (!validVideoExtensions.Contains(VideoExtension)) {
                    fileStrings =
                      (from file in Directory.GetFiles(OutputFrameFolder)
                       where _decalSupportedExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)
                       select file)
                      .ToArray();

                    if (fileStrings.Length == 0) {
                        throw new ApplicationException("Failed FFmpeg decoder wrapper");
                    }

                    Array.Sort(fileStrings, new GenericAlphaNumericComparer<string>());
                    CreateTextureAssets(fileStrings, progressState, ref texture, ref framesTextureInfoDictionary);
                }

                if (texture == null) {
                    Log.Error("Either texture file not created or file path not found");
                    return null;
                }

                dataModel.Name = _videoName;
                dataModel.Texture = texture;
                dataModel.BumpMapDecal = false;
                dataModel.LockDecalAspectRatio = true;
                dataModel.FPS = SelectedFPS;
                dataModel.FramesLocation = OutputFrameFolder;
                dataModel.Files = fileStrings;
                dataModel.IsImageSequence = IsImageSequence;
                dataModel.VideoExtension = VideoExtension;
                dataModel.VideoLocation = VideoLocation;
                dataModel.FramesTextureInfoDictionary = framesTextureInfoDictionary;
                dataModel.Width = videoInfo.Width;
                dataModel.Height = videoInfo.Height;

                var asset = assetAccessor.GetAsset(texture) as TextureWrapper;
                if (asset != null) {
                    float aspectRatio = asset.AspectRatio;
                    dataModel.LocalSpaceProjection = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis / aspectRatio, Float3.Origin);
                }

                if (fileStrings.Length > 0 && dataModel.Texture.HasTransparency(fileStrings[fileStrings.Length / 2])) {
                    dataModel.DecalImageMaskType = DecalMaskType.Alpha;
                }
            }
            return dataModel;
        }

        /// <summary>
        /// Builds one texture per frame file without adding it to the inventory, records each as an
        /// InventoryTextureNode holding its name, guid, usage and construction info, then builds
        /// the decal texture from the middle node. texture is overwritten and the list is appended
        /// to. fileStrings must not be empty: with no files the final index lookup throws
        /// ArgumentOutOfRangeException, which callers avoid by throwing first.
        /// </summary>
        private void CreateTextureAssets(string[] fileStrings, IProgressState progressState, ref IInventoryTextureDataModel texture, ref List<InventoryTextureNode> framesTextureInfoDictionary)
        {
            // Gathers the document-side texture of every video texture already in the project by
            // mapping each to its animation counterpart and mapping that one's Texture back; this
            // list is handed to DeleteAllUnusedTextures after every frame.
            IEnumerable<IVideoTextureDataModel> videoTextures = undoRedoDataProvider.Project.Traverse().Where(node => node is IVideoTextureDataModel).Select(node => (IVideoTextureDataModel)node);
            List<IInventoryTextureDataModel> videoTextureDataModel = new List<IInventoryTextureDataModel>();
            foreach (var videoTexture in videoTextures) {
                IVideoTextureDataModel frameVideoTextureDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IVideoTextureDataModel>(videoTexture);
                videoTextureDataModel.Add(animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(frameVideoTextureDataModel.Texture));
            }

            using (ProgressTask TaskBuildTextureWithoutAddingToInvent = progressState.CreateTask(0.9f, ManipulateResource.VT_Preparing_Texture_Assets_ProgressState))
            {
                // finishingIterator marks thirds of the frames: with 9 files, progress goes to 0.6
                // at i = 3 and to 0.9 at i = 6, while the third mark, 9, is never reached inside
                // the loop. Integer division sets the marks, so with 2 files they fall at i = 0
                // and i = 1.
                int finishingIterator = 1;
                for (int i = 0; i < fileStrings.Length; i++) {
                    // Each call replaces texture, so only the frame nodes keep the per-frame
                    // results.
                    texture = projectDocumentHelpers.BuildTextureWithoutAddingToInvent(fileStrings[i], true, TextureUsage.Color);
                    InventoryTextureNode framesInfo = new InventoryTextureNode
                    {
                        Active = texture.Active,
                        Name = texture.Name,
                        Guid = texture.Guid,
                        TextureUsage = texture.TextureUsage,
                        TextureConstructionInfo = new TextureConstructionInfo
                        {
                            ImageHandle = texture.AssetHandle as ImageHandle,
                            TextureSettings = texture.TextureSettings,
                            TextureOperations = texture.TextureOperations
                        }
                    };
                    framesTextureInfoDictionary.Add(framesInfo);

                    if (i == (fileStrings.Length)*finishingIterator/3) {
                        finishingIterator++;
                        TaskBuildTextureWithoutAddingToInvent.SetProgress(0.3f* finishingIterator);
                    }

                    // Cleanup runs after every frame rather than once at the end, first through
                    // the helper given the existing video textures' list, then by pruning the
                    // asset store against the project.
                    projectDocumentHelpers.DeleteAllUnusedTextures(videoTextureDataModel);
                    ProjectCleaner.RemoveUnreferencedItemsFromAssetWrapperDataStore(undoRedoDataProvider.ProjectDataStore, undoRedoDataProvider.Project);
                }
            }

            // The middle frame becomes the decal's texture: with 10 files, index 5. One more prune
            // of the asset store follows once that texture is built.
            texture = projectDocumentHelpers.BuildVideoFrameTexture(framesTextureInfoDictionary[fileStrings.Length / 2]);
            ProjectCleaner.RemoveUnreferencedItemsFromAssetWrapperDataStore(undoRedoDataProvider.ProjectDataStore, undoRedoDataProvider.Project);
        }
    }
}
