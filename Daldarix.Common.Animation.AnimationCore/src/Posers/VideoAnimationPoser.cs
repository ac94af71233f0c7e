/*
 * Shows the frame of a video texture that matches the animation time. The frame comes either from
 * an image sequence's per-frame texture info or from decoding the video file through the FFmpeg
 * decoder plugin. Pose and CurrentPose remap time for looping and pass the elapsed time to
 * DoEvaluateFrameIndex; CurrentPose also stores the playback manager that the video-file path
 * reads. When paused, one frame is decoded at the requested time. While playing, frames come from
 * a front list covering cacheTime from _bufferStackStartTime, and a BufferJob thread decodes the
 * next window into a back list that is swapped in when time leaves the front window. Each chosen
 * frame becomes an inventory texture set through the changer, after which the old texture's
 * reference is dropped and unreferenced items are purged.
 */
using System.Collections.Generic;
using System.Threading;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    using Daldarix.Common.Animation.AnimationCore.Manage;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Project;
    using Daldarix.Common.Interfaces;
    using System.IO;
    using Daldarix.Exchange.Imaging.Types;
    using Daldarix.Exchange.FFmpeg;
    using System;

    public class VideoAnimationPoser : IPoser
    {
        private readonly IVideoTextureAnimationDataModel videoAnimationDataModel;

        private readonly IProjectDocumentHelpers projectDocumentHelpers;

        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IDataProvider documentDataProvider;
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        private readonly IMiscPluginManager<IFFmpegDecoder> _fFmpegDecoderManager;

        private readonly VideoTextureRefManager videoTextureRefManager;

        /// <summary>
        /// Non-null while BufferJob runs. BufferJob sets it back to null as its last step, which is
        /// what AbortBackThred and the wait in DoEvaluateFrameIndex poll for.
        /// </summary>
        private Thread _backBufferThread;

        /// <summary>
        /// Set only by CurrentPose. The video-file path reads Speed, IsPlaying and IsLooping from
        /// it, and BufferJob keeps looping only while it reports playing.
        /// </summary>
        private AnimationPlaybackManager animationPlaybackManager;
        /// <summary>
        /// +1 for a positive Speed and -1 otherwise, so a Speed of 0 also gives -1; it sets which
        /// side of _bufferStackStartTime the next window lies on.
        /// </summary>
        private int _playbackDirection;
        /// <summary>
        /// Length of each decoded window in animation time units; within a window, frame indices
        /// run up to FPS * cacheTime - 1, which is 89 at FPS 30.
        /// </summary>
        private readonly float cacheTime = 3;
        private string _videoName = "";
        private Image _image;
        /// <summary>
        /// Held around every GetFrames call, so the synchronous decode and BufferJob's decode never
        /// overlap.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Frames for the next window, filled by BufferJob. When it is empty, BufferJob decodes and
        /// there is nothing to swap in.
        /// </summary>
        private List<byte[]> _backPixelBuffersList = new List<byte[]>();
        /// <summary>
        /// Frames for the window starting at _bufferStackStartTime; a frame is picked at index FPS
        /// * (time - _bufferStackStartTime) - 1.
        /// </summary>
        private List<byte[]> _frontPixelBuffersList = new List<byte[]>();
        private float _bufferStackStartTime;
        /// <summary>
        /// Set by AbortBackThred to end BufferJob's loop.
        /// </summary>
        private volatile bool _stopBackThread;
        /// <summary>
        /// Set by BufferJob when its last decode failed or gave no frames, so the pose stops waiting.
        /// </summary>
        private volatile bool _backBufferDecodeFailed;

        public VideoAnimationPoser(
            IVideoTextureAnimationDataModel videoAnimationDataModel,
            IProjectDocumentHelpers projectDocumentHelpers,
            IAnimationDataProvider animationDataProvider,
            IDataProvider documentDataProvider,
            VideoTextureRefManager videoTextureRefManager,
            IUndoRedoDataProvider undoRedoDataProvider,
            IMiscPluginManager<IFFmpegDecoder> fFmpegDecoderManager)
        {
            this.videoAnimationDataModel = videoAnimationDataModel;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.animationDataProvider = animationDataProvider;
            this.documentDataProvider = documentDataProvider;
            this.videoTextureRefManager = videoTextureRefManager;
            this.undoRedoDataProvider = undoRedoDataProvider;
            _fFmpegDecoderManager = fFmpegDecoderManager;
        }

        /// <summary>
        /// Blocks the caller, polling every 100 ms, until BufferJob has cleared _backBufferThread.
        /// It returns at once when no thread is running.
        /// </summary>
        public void AbortBackThred()
        {
            _stopBackThread = true;
            while (_backBufferThread != null)
            {
                Thread.Sleep(100);
            }
        }

        public bool GetPositionAtTime(IBaseDataModel documentTierAnimatedDataModel, float time, out Matrix34 position, out Matrix34 target)
        {
            // A video animation moves nothing, so no position is reported.
            position = Matrix34.Identity;
            target = Matrix34.Identity;
            return false;
        }

        public void Pose(
            IBaseDataModel animationTierAnimatedDataModel, 
            IBaseDataModel documentTierAnimatedDataModel, 
            IChanger changer, 
            IPositionChanger posChanger, 
            float time)
        {
            if (videoAnimationDataModel.Duration < Single.Epsilon)
                return;
            var animatedDataModel = animationTierAnimatedDataModel as IVideoTextureDataModel;
            var documentAnimatedDataModel = documentTierAnimatedDataModel as IVideoTextureDataModel;

            if (animatedDataModel is null || documentAnimatedDataModel is null)
                return;

            int timeCycleOffset = 0;
            var timeStart = this.videoAnimationDataModel.StartTime;
            var timeEnd = this.videoAnimationDataModel.StartTime + this.videoAnimationDataModel.Duration;
            time = LoopMapper.RemapTimeForLooping(time, timeStart, timeEnd,
                videoAnimationDataModel.LoopMethod, out timeCycleOffset);
            // Elapsed time since StartTime, not a 0..1 fraction: StartTime 1 and a remapped time
            // of 2.5 give 1.5. The cycle offset is not used.
            var clampedVirtualTime = time - timeStart;
            
            DoEvaluateFrameIndex(animatedDataModel, documentAnimatedDataModel, changer, clampedVirtualTime);
        }

        public void CurrentPose(
            AnimationPlaybackManager playbackManager,
            IBaseDataModel animationTierAnimatedDataModel,
            IBaseDataModel documentTierAnimatedDataModel,
            IChanger changer,
            IPositionChanger posChanger,
            float time)
        {
            if (videoAnimationDataModel.Duration < Single.Epsilon)
                return;
            // Must be set before the video-file path runs, since that path and BufferJob read it.
            this.animationPlaybackManager = playbackManager;

            var animatedDataModel = animationTierAnimatedDataModel as IVideoTextureDataModel;
            var documentAnimatedDataModel = documentTierAnimatedDataModel as IVideoTextureDataModel;

            if (animatedDataModel is null || documentAnimatedDataModel is null)
                return;

            int timeCycleOffset = 0;
            var timeStart = this.videoAnimationDataModel.StartTime;
            var timeEnd = this.videoAnimationDataModel.StartTime + this.videoAnimationDataModel.Duration;
            time = LoopMapper.RemapTimeForLooping(time, timeStart, timeEnd,
                videoAnimationDataModel.LoopMethod, out timeCycleOffset);
            var clampedVirtualTime = time - timeStart;
            
            DoEvaluateFrameIndex(animatedDataModel, documentAnimatedDataModel, changer, clampedVirtualTime);
        }

        private void DoEvaluateFrameIndex(
            IVideoTextureDataModel animatedDataModel,
            IVideoTextureDataModel documentAnimatedDataModel,
            IChanger changer, float time)
        {
            if (animatedDataModel == null)
                return;

            // Converts animation time to media time. A 10-unit video over a 5-unit animation gives
            // a scale of 2, so an elapsed time of 2 maps to 4.
            float animationTimeScale = documentAnimatedDataModel.Duration / this.videoAnimationDataModel.Duration;
            
            if (animatedDataModel.IsImageSequence)
            {
                // The index is taken from media time, minus one and floored at 0, so FPS 24 at
                // media time 1 gives 23. An index past the last frame leaves the texture
                // unchanged.
                int index = (int) (animatedDataModel.FPS * time * animationTimeScale) - 1;
                if (index < 0)
                    index = 0;

                if (index > animatedDataModel.FramesTextureInfoDictionary.Count-1)
                    return;

                var textureInfo = animatedDataModel.FramesTextureInfoDictionary[index];
                if (textureInfo != null)
                {
                    // Read before the texture changes, so it can be released afterwards.
                    var previousDocumentInventoryTextureDataModel =
                        this.animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(animatedDataModel.Texture);

                    var bufferedDocumentInventoryTextureDataModel = projectDocumentHelpers.BuildVideoFrameTexture(textureInfo);
                    if (bufferedDocumentInventoryTextureDataModel == null)
                        return;

                    var bufferedAnimationInventoryDataModel =
                        this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(
                            bufferedDocumentInventoryTextureDataModel);

                    changer.ChangeProperty(animatedDataModel, "Texture", bufferedAnimationInventoryDataModel);
                

                    // delete stray old textures.
                    if (previousDocumentInventoryTextureDataModel != null
                        && previousDocumentInventoryTextureDataModel != documentAnimatedDataModel.Texture
                        && documentDataProvider.Project.Inventory.Textures.Contains(previousDocumentInventoryTextureDataModel))
                    {
                        // The old texture is released only if it is not the document's own texture
                        // and is still in the inventory's Textures.
                        this.videoTextureRefManager.RemoveReference(this.documentDataProvider.Project.Inventory,
                            "Textures", previousDocumentInventoryTextureDataModel);
                    }

                    // Runs after each frame change to purge store items that nothing refers to any
                    // more.
                    ProjectCleaner.RemoveUnreferencedItemsFromAssetWrapperDataStore(undoRedoDataProvider.ProjectDataStore, undoRedoDataProvider.Project);
                }
                else
                    return;
            }
            else
            {
                if (_fFmpegDecoderManager.IsPluginAvailable)
                {
                    // A missing file leaves the current texture in place.
                    if (!File.Exists(animatedDataModel.VideoLocation))
                        return;
                    bool isTimeInFrontBuffer = true;

                    time = time * animationTimeScale;
                    // Offset into the front window, which covers 0..cacheTime from
                    // _bufferStackStartTime.
                    float bufferedTime = time - _bufferStackStartTime;
                    if (bufferedTime > cacheTime || bufferedTime < 0)
                        isTimeInFrontBuffer = false;

                    _playbackDirection = animationPlaybackManager.Speed > 0 ? 1 : -1;

                    // Paused or scrubbing: decode only the single frame at this time, bypassing
                    // the window lists.
                    if (!animationPlaybackManager.IsPlaying)
                    {
                        // Within 0.001 of the end, the decode time is moved back by cacheTime;
                        // with Duration 10 the frame is taken at 7.
                        if (Math.Abs(time - documentAnimatedDataModel.Duration) < 0.001f)
                        {
                            time -= cacheTime;
                        }

                        // Four bytes per pixel, so 1920 x 1080 needs 8,294,400 bytes; it is passed
                        // by ref to the plugin.
                        byte[] pixelBuffer = new byte[animatedDataModel.Width * animatedDataModel.Height * 4];
                        string err;
                        _fFmpegDecoderManager.Plugin.GetFrameAtTime(animatedDataModel.VideoLocation, time, ref pixelBuffer,
                            out err);
                        // Any error text skips this frame and keeps the previous texture.
                        if (!String.IsNullOrEmpty(err))
                            return;

                        var buffer = new ImageBuffer()
                        {
                            Format = ImageBufferFormat.ARGB8,
                            Width = animatedDataModel.Width,
                            Height = animatedDataModel.Height,
                            PixelData = pixelBuffer
                        };

                        _image = new Image() {PrimaryImageBuffer = buffer};
                        // A fixed suffix, so every paused frame of this video uses the same
                        // texture name.
                        _videoName = documentAnimatedDataModel.Name + "_offset";
                    }
                    else
                    {
                        // Time has jumped at least two windows from the current start, or nothing
                        // is decoded yet, so a new front window is decoded synchronously. For
                        // example, cacheTime 3, a start of 0 and time 6.5 trigger a reload.
                        if (Math.Abs(time - _bufferStackStartTime) >= 2 * cacheTime || _frontPixelBuffersList.Count == 0)
                        {
                            float startTime = time;

                            // Near the end the start is pulled back so the window spans cacheTime:
                            // Duration 10 and time 8.5 give 7. Playing backwards, the window ends
                            // at time instead, so time 5 gives 2; this reverse rule overrides the
                            // end clamp.
                            if (time > documentAnimatedDataModel.Duration - cacheTime)
                            {
                                startTime = documentAnimatedDataModel.Duration - cacheTime;
                            }

                            if (animationPlaybackManager.Speed < 0)
                            {
                                startTime = time - cacheTime;
                            }

                            if (startTime < 0)
                                startTime = 0;

                            List<byte[]> decodedFrames;
                            lock (_lock)
                            {
                                _fFmpegDecoderManager.Plugin.GetFrames(animatedDataModel.VideoLocation, 
                                    animatedDataModel.Width * animatedDataModel.Height * 4, startTime, out decodedFrames);
                            }

                            _frontPixelBuffersList = decodedFrames;
                            _bufferStackStartTime = startTime;
                            // Back frames belonged to the old start and are dropped, so BufferJob
                            // decodes from the new one.
                            _backPixelBuffersList.Clear();
                        }
                        else if (!isTimeInFrontBuffer)
                        {
                            // Waits until BufferJob's frames arrive, its thread ends or its decode
                            // fails.
                            if (_backPixelBuffersList.Count == 0)
                            {
                                if (_backBufferThread != null)
                                {
                                    // Waits for the background thread to deliver the next window;
                                    // this spins until that thread ends or its decode gives no frames.
                                    while (_backPixelBuffersList.Count == 0 && _backBufferThread != null && !_backBufferDecodeFailed)
                                    {
                                        Thread.Sleep(100);
                                    }
                                };
                            }

                            // The back frames become the front window, and the start moves one
                            // cacheTime in the play direction. This is the same rule BufferJob
                            // used to pick those frames, so the two must change together.
                            if (_backPixelBuffersList.Count > 0)
                            {
                                _frontPixelBuffersList = new List<byte[]>(_backPixelBuffersList);

                                float startTime = _bufferStackStartTime + _playbackDirection * cacheTime;

                                // Past the end, the start wraps to 0 when looping, else steps back
                                // one window; below 0 it wraps to Duration - cacheTime when
                                // looping, else stays 0. For example, going forward from 6 with
                                // cacheTime 3 and Duration 8 gives 9 ≥ 8, so the start becomes 0
                                // when looping and 3 otherwise.
                                if (startTime >= documentAnimatedDataModel.Duration)
                                {
                                    startTime = animationPlaybackManager.IsLooping ? 0 : _bufferStackStartTime - cacheTime;
                                }
                                else if (startTime < 0)
                                {
                                    startTime = animationPlaybackManager.IsLooping
                                        ? documentAnimatedDataModel.Duration - cacheTime : 0;
                                }
                                if (startTime < 0)
                                    startTime = 0;

                                _bufferStackStartTime = startTime;
                                // Cleared after the new start is stored, so BufferJob, which
                                // decodes whenever this list is empty, reads the new start.
                                _backPixelBuffersList.Clear();
                            }
                        }

                        if (animationPlaybackManager.IsPlaying && _backPixelBuffersList.Count <= 0)
                        {
                            // A background decode starts only if a full window fits ahead of time,
                            // or one behind it lies within the duration.
                            if (time + cacheTime < documentAnimatedDataModel.Duration || ((time - cacheTime) > 0 && (time - cacheTime) < documentAnimatedDataModel.Duration))
                            {
                                StartPollThreads(animatedDataModel);
                            }
                        }

                        bufferedTime = time - _bufferStackStartTime;
                        // Times outside the window fall back to the window's first frame.
                        if (bufferedTime < 0 || bufferedTime > cacheTime)
                            bufferedTime = 0;

                        // FPS 30 and 1.5 into the window give index 44; an index beyond the
                        // decoded frames keeps the previous texture.
                        int index = (int)(animatedDataModel.FPS * bufferedTime) - 1;
                        if (index < 0)
                            index = 0;

                        if (index >= _frontPixelBuffersList.Count || _frontPixelBuffersList.Count == 0)
                            return;
                        var buffer = new ImageBuffer()
                        {
                            Format = ImageBufferFormat.ARGB8,
                            Width = animatedDataModel.Width,
                            Height = animatedDataModel.Height,
                            PixelData = _frontPixelBuffersList[index]
                        };

                        _image = new Image() { PrimaryImageBuffer = buffer };
                        // The name carries the window-relative index.
                        _videoName = string.Format("{0}{1}", documentAnimatedDataModel.Name, index);
                    }

                    var previousDocumentInventoryTextureDataModel =
                       this.animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(animatedDataModel.Texture);

                    var bufferedDocumentInventoryTextureDataModel = projectDocumentHelpers.BuildTexturefromPixelDataModel(_image, _videoName, false);
                    if (bufferedDocumentInventoryTextureDataModel == null)
                        return;

                    var bufferedAnimationInventoryDataModel =
                        this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryTextureDataModel>(
                            bufferedDocumentInventoryTextureDataModel);

                    changer.ChangeProperty(animatedDataModel, "Texture", bufferedAnimationInventoryDataModel);


                    // delete stray old textures.
                    if (previousDocumentInventoryTextureDataModel != null
                        && previousDocumentInventoryTextureDataModel != documentAnimatedDataModel.Texture
                        && documentDataProvider.Project.Inventory.DataReferencesContains(previousDocumentInventoryTextureDataModel))
                    {
                        // Same release rule as the image-sequence branch, except membership is
                        // checked with DataReferencesContains.
                        this.videoTextureRefManager.RemoveReference(this.documentDataProvider.Project.Inventory,
                            "Textures", previousDocumentInventoryTextureDataModel);
                    }

                    ProjectCleaner.RemoveUnreferencedItemsFromAssetWrapperDataStore(undoRedoDataProvider.ProjectDataStore, undoRedoDataProvider.Project);
                }
            }
        }

        /// <summary>
        /// Starts at most one BufferJob thread. IsBackground lets the process exit without waiting
        /// for it, and lowest priority keeps decoding behind other work.
        /// </summary>
        private void StartPollThreads(IVideoTextureDataModel animatedDataModel)
        {
            if (_backBufferThread == null)
            {
                _backBufferThread = new Thread(BufferJob)
                {
                    Priority = ThreadPriority.Lowest,
                    IsBackground = true,
                    Name = "Buffer Video pixel data"

                };
                _backBufferThread.Start(new object[] { animatedDataModel });
            }
        }

        private void BufferJob(Object args)
        {
            // The model arrives wrapped in the one-element object array built by StartPollThreads.
            IVideoTextureDataModel animatedVideoDataModel = (IVideoTextureDataModel) ((object[])args)[0];

            var documentAnimatedDataModel = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IVideoTextureDataModel>(animatedVideoDataModel);
            // Requires the concrete VideoTextureDataModel; any other implementation makes this
            // cast throw.
            VideoTextureDataModel animatedDataModel = (VideoTextureDataModel) animatedVideoDataModel;

            // Runs while playback continues and no stop is requested; while the back list holds
            // frames, it loops without decoding.
            while (animationPlaybackManager != null && animationPlaybackManager.IsPlaying && !_stopBackThread)
            {
                if (_backPixelBuffersList.Count <= 0)
                {
                    // Same next-window rule as the swap in DoEvaluateFrameIndex.
                    float startTime = _bufferStackStartTime + _playbackDirection * cacheTime;

                    if (startTime >= documentAnimatedDataModel.Duration)
                    {
                        startTime = animationPlaybackManager.IsLooping ? 0 : _bufferStackStartTime - cacheTime;
                    }
                    else if (startTime < 0)
                    {
                        startTime = animationPlaybackManager.IsLooping
                            ? documentAnimatedDataModel.Duration - cacheTime : 0;
                    }

                    if (startTime < 0)
                        startTime = 0;

                    try
                    {
                        // Decodes straight into _backPixelBuffersList through the out argument,
                        // under the lock shared with the synchronous decode.
                        lock (_lock)
                           _fFmpegDecoderManager.Plugin.GetFrames(animatedDataModel.VideoLocation,
                                animatedDataModel.Width * animatedDataModel.Height * 4, startTime, out _backPixelBuffersList);
                    }
                    catch (Exception e)
                    {
                        // A decode exception is only written to the console, and the flag below is
                        // set from whatever the list then holds.
                        Console.WriteLine(e);
                    }
                    // Zero frames set the flag that releases the wait in DoEvaluateFrameIndex.
                    _backBufferDecodeFailed = _backPixelBuffersList.Count == 0;
                }
            }

            // Emptying both lists and nulling the thread field ends the waits that poll
            // _backBufferThread. The empty front list also makes the next playing frame decode a
            // fresh window synchronously.
            _backPixelBuffersList.Clear();
            _frontPixelBuffersList.Clear();
            _backBufferThread = null;
        }
    }
}
