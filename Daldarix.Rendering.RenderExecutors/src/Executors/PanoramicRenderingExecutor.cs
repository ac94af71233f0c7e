/*
 * Renders a single panoramic image from the current camera, then writes a viewer web page and a
 * thumbnail next to it. DoRenderWork backs up the camera's type, field of view, aspect, aimability
 * and position and target matrices. It moves the camera's animations into the Animations list,
 * lets PrepareCamera rewrite the camera for the panorama, runs Perform and restores everything in
 * ResetCamera. The backed-up values live in protected properties, so subclasses overriding Perform
 * or PrepareCamera work on the same saved state. Save, cancel and stop requests are handled
 * between frames under a lock on the shared command store.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Rendering.RenderExecutors.Manage;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Rendering.RenderExecutors.Executors;

public class PanoramicRenderingExecutor : CommonRenderingExecutor
{
    public PanoramicRenderingExecutor(
        OfflineRenderingStatus status,
        IRenderExecutorExecutorContext viewContext,
        IRenderDefinitionProv renderDefinitionProv,
        IDelayedBatchOperator delayedBatchOperator,
        IDataProvider dataProvider,
        IUndoRedoManager changer,
        OfflineImageSaving offlineImageSaving,
        IImageManager imageManager,
        OfflineCommunicationManagement offlineCommunicationManagement,
        ISystemTrayIcon systemTrayIcon,
        IProjectCurrents projectCurrents,
        NextFrameCommandStore nextFrameCommandStore,
        IAnimationDataProvider animationDataProvider,
        IAnimationPositionChanger animationPositionChanger,
        IAnimationChanger animationChanger
    )
        : base(
            status,
            viewContext,
            renderDefinitionProv,
            delayedBatchOperator,
            dataProvider,
            offlineImageSaving,
            imageManager,
            projectCurrents
        )
    {
        Changer = changer;
        AnimPosChanger = animationPositionChanger;
        AnimChanger = animationChanger;
        OfflineCommunicationManagement = offlineCommunicationManagement;
        SystemTrayIcon = systemTrayIcon;
        NextFrameCommandStore = nextFrameCommandStore;
        AnimationDataProvider = animationDataProvider;
    }

    /// <summary>
    /// Holds the camera's detached animations, in their original order, from BackupAndPrepareCamera
    /// until ResetCamera empties it again.
    /// </summary>
    protected IObservableEnumerable<IAnimationDataModel> Animations { get; } =
        new ObservableList<IAnimationDataModel>();

    protected OfflineCommunicationManagement OfflineCommunicationManagement { get; }
    protected NextFrameCommandStore NextFrameCommandStore { get; }
    protected ISystemTrayIcon SystemTrayIcon { get; }
    protected IAnimationDataProvider AnimationDataProvider { get; }
    /// <summary>
    /// Camera is the current document camera and supplies the animations. AnimationCamera is its
    /// mapped counterpart, whose properties are read, rewritten and restored.
    /// </summary>
    protected ICameraDataModel Camera { get; set; }
    protected ICameraDataModel AnimationCamera { get; set; }

    protected IAnimationPositionChanger AnimPosChanger { get; }
    protected IAnimationChanger AnimChanger { get; }
    protected IUndoRedoManager Changer { get; }

    protected Float3 CameraPosition { get; set; }
    protected Float3 CameraTarget { get; set; }
    protected Matrix34 CameraPositionMatrix { get; set; }
    protected Matrix34 CameraTargetMatrix { get; set; }
    protected Float2 AspectRatio { get; set; }
    protected CameraTypes CameraType { get; set; }
    protected bool IsAimable { get; set; }
    protected float PerspectiveVFieldOfView { get; set; }

    protected override string ExecutorDescription => "Panorama";

    /// <summary>
    /// The camera must be restored afterwards; ResetCamera runs even when Perform throws.
    /// </summary>
    protected override void DoRenderWork()
    {
        BackupAndPrepareCamera();
        try
        {
            Perform();
        }
        finally
        {
            ResetCamera();
        }
    }

    /// <summary>
    /// Each early return skips every later step: no saved files means no web page, and a failed web
    /// page means no thumbnail and no output item.
    /// </summary>
    protected virtual void Perform()
    {
        string targetPath = Path.Combine(
            JobOutputPath,
            RenderOutputNamingHelper.BuildPanoOutputFilename(RenderOutputSettings, "")
        );
        // One image, progress index 0 of 1, with an empty name suffix.
        List<string> filenames = RenderAndSave(targetPath, 0, 1);
        if (!filenames.Any())
        {
            return;
        }

        bool webpageCreated = RenderPanoHelper.CreateWebPage(
            JobOutputPath,
            RenderOutputSettings,
            Camera.StereoMode
        );
        if (!webpageCreated)
        {
            return;
        }

        CreateThumbnail(JobOutputPath, RenderOutputSettings);

        // The recorded output is the RunMe.exe path in the job folder, not the rendered image.
        RenderOutput.Add(new OutputItemDm(Path.Combine(JobOutputPath, "RunMe.exe")));
    }

    protected void BackupAndPrepareCamera()
    {
        // Captured once, so ResetCamera restores this same camera even if the current camera
        // changes meanwhile.
        Camera = ProjectCurrents.CurrentCamera;
        AnimationCamera =
            AnimationDataProvider.GetMappedDataModelDocumentToAnimation<ICameraDataModel>(Camera);

        // Translation rows of the world and aim matrices; ResetCamera restores the camera's own
        // position and target matrices.
        CameraPosition = AnimationCamera.GetWorldMatrix().d;
        CameraTarget = AnimationCamera.GetAimTargetMatrix().d;
        // Captured before PrepareCamera runs, so these hold the values from before the panorama
        // changes.
        CameraPositionMatrix = AnimationCamera.Position;
        CameraTargetMatrix = AnimationCamera.Target;
        CameraType = AnimationCamera.CameraType;
        PerspectiveVFieldOfView = AnimationCamera.PerspectiveVFieldOfView;
        AspectRatio = AnimationCamera.AspectRatio;
        IsAimable = AnimationCamera.IsAimable;

        // Removing index 0 through the undo manager and appending each item keeps the order:
        // camera [A, B, C] leaves Animations as [A, B, C] and the camera with none.
        while (Camera.Animations.Any())
        {
            IAnimationDataModel animation = Camera.Animations.First();
            Changer.RemoveReference(Camera, "Animations", 0);
            Animations.Add(animation);
        }

        // Runs only after every backup, so the changes it makes are never saved as originals.
        PrepareCamera();
    }

    protected virtual void PrepareCamera()
    {
        // The virtual default passes the backed-up camera type to the helper; overrides can
        // prepare the camera another way.
        RenderPanoHelper.PrepareCamera(AnimChanger, AnimationCamera, CameraType);
    }

    /// <summary>
    /// Restores type, field of view, aspect, aimability, position and target, then reattaches
    /// animations first-to-last so their order is preserved.
    /// </summary>
    protected void ResetCamera()
    {
        // Properties are restored through AnimChanger on AnimationCamera, while animations go back
        // onto Camera through the undo manager.
        AnimChanger.ChangeProperty(AnimationCamera, "CameraType", CameraType);
        AnimChanger.ChangeProperty(AnimationCamera, "PerspectiveVFieldOfView", PerspectiveVFieldOfView);
        AnimChanger.ChangeProperty(AnimationCamera, "AspectRatio", AspectRatio);
        AnimChanger.ChangeProperty(AnimationCamera, "IsAimable", IsAimable);
        AnimChanger.ChangeProperty(AnimationCamera, "Position", CameraPositionMatrix);
        AnimChanger.ChangeProperty(AnimationCamera, "Target", CameraTargetMatrix);
        // Takes from the front and appends to the camera, so [A, B, C] is reattached as A, B, C.
        while (Animations.Any())
        {
            IAnimationDataModel animation = Animations.First();
            Animations.RemoveAt(0);
            Changer.AddReference(Camera, "Animations", animation);
        }
    }

    protected override bool DoInbetweenFrameStuff()
    {
        OfflineCommunicationManagement.DoPolling();
        lock (NextFrameCommandStore)
        {
            // Same request handling as the render loop's save, but to the fixed panorama name and
            // with no tray notice.
            if (NextFrameCommandStore.DoSaveImage)
            {
                string targetPath = Path.Combine(
                    JobOutputPath,
                    RenderOutputNamingHelper.BuildPanoOutputFilename(RenderOutputSettings, "")
                );
                OfflineImageSaving.SaveImages(targetPath, Get360ImageMetadata());

                NextFrameCommandStore.DoSaveImage = false;
                OfflineCommunicationManagement.SendSaveRenderOutput(targetPath);

                // Checked only inside a save request; if this flag is set without DoSaveImage, it
                // stays set.
                if (NextFrameCommandStore.DoOpenSavedImage)
                {
                    System.Diagnostics.Process.Start(targetPath);
                    NextFrameCommandStore.DoOpenSavedImage = false;
                }
            }

            if (NextFrameCommandStore.DoCancelBackgroundRendering)
            {
                ViewContext.FrameRenderer.CancelBackgroundRendering();
                NextFrameCommandStore.DoCancelBackgroundRendering = false;
            }

            // The kill flag is not cleared here, so every later call also returns false.
            if (NextFrameCommandStore.DoKillRenderer)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Loads the rendered panorama from the helper's path and passes 200 to DoResize. It saves the
    /// result as "thumbnail" with the source's extension at quality 1.0. The file always goes into
    /// JobOutputPath, whatever outputPath is given, and the method returns true whenever nothing
    /// throws.
    /// </summary>
    private bool CreateThumbnail(string outputPath, IRenderOutputSettings renderOutputSettings)
    {
        string inputPath = RenderPanoHelper.OutputImagePath(outputPath, renderOutputSettings);
        Image image = ImageManager.LoadImage(inputPath, new DummyProgressState());
        BitmapSource resized = ImageManager.DoResize(image, new DummyProgressState(), 200, out Size size);
        string thumbnailPath = Path.Combine(JobOutputPath, "thumbnail" + Path.GetExtension(inputPath));
        ImageManager.SaveBitmapSource(resized, thumbnailPath, 1.0f, new DummyProgressState());
        return true;
    }
}
