/*
 * Turns a SolidWorks model document's viewpoints into camera data models: the current viewport,
 * the named views from index ten on, and the document's camera features. Cameras made from view
 * rotations are framed on the model's bounding box and then finished by the injected
 * CameraBuilder. Camera features are instead read directly for position, target, up vector,
 * projection and lock state. Build returns every camera made, together with the one to treat as
 * active.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Utility;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.SolidWorksUtils;
using Daldarix.LocalizationResources.ImportResources;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;

namespace SolidWorks.Visualize.Implementation.Build;

public class BuildCameras
{
    private readonly CameraBuilder _swCameraBuilder;

    public BuildCameras(CameraBuilder swCameraBuilder)
    {
        _swCameraBuilder = swCameraBuilder;
    }

    /// <summary>
    /// The viewport camera is always added first and starts as the active camera. A camera feature
    /// replaces it as active only when the active view's camera ID equals that feature's index in
    /// the loop below.
    /// </summary>
    public (IEnumerable<ICameraDataModel> AllCameras, ICameraDataModel? ActiveCamera) Build(ModelDoc2 SwModel, Float2 aspectRatio)
    {
        var cameras = new List<ICameraDataModel>();
        ICameraDataModel? activeCamera = null;
        ModelView activeView = SwModel.ActiveView;
        var bbox = BuilderHelpers.GetBoundingBox(SwModel);

        activeCamera = BuildCameraFromViewRotation(bbox, activeView.Xform, ImportResource.DLI_SOLIDWORKS_Viewport, aspectRatio);
        cameras.Add(activeCamera);

        string[] modelViews = SwModel.GetModelViewNames();
        // Names at indices 0 to 9 are skipped, so only later names become cameras; a document with
        // 12 view names adds two cameras here.
        if (modelViews.Length > 10)
        {
            for (int i = 10; i < modelViews.Length; i++)
            {
                double[] viewRotation = SwModel.Extension.GetNamedViewRotation(modelViews[i]);
                var cameraDataModel = BuildCameraFromViewRotation(bbox, viewRotation, modelViews[i], aspectRatio);
                cameras.Add(cameraDataModel);
            }
        }

        if (SwModel.Extension.GetCameraCount() > 0)
        {
            // The value -1 matches no loop index, so when the active view has no camera the
            // viewport camera stays active.
            int activeCameraId = -1;

            if (activeView.Camera != null)
            {
                activeCameraId = activeView.Camera.ID;
            }

            // Cameras are fetched by index from 0 to count minus one, and the count is queried
            // again on each pass. A null result is skipped and does not stop the loop.
            for (int i = 0; i < SwModel.Extension.GetCameraCount(); i++)
            {
                var swCamera = SwModel.Extension.GetCameraById(i);

                if (swCamera != null)
                {
                    ICameraDataModel cameraDataModel = BuildCameraFromSWCamera(swCamera);
                    cameras.Add(cameraDataModel);

                    if (i == activeCameraId)
                    {
                        activeCamera = cameraDataModel;
                    }
                }
            }
        }

        return (cameras, activeCamera);
    }

    public CameraDataModel BuildCameraFromViewRotation(AxisAlignedBoundingBox bbox, double[] viewRotation,  string name, Float2 aspectRatio = default)
    {
        // Elements 2, 5 and 8 of the rotation array, each negated, give the view direction;
        // elements 1, 4 and 7, negated, give the up direction. The array therefore needs at least
        // nine entries.
        var swViewVector = new Float3(-(float)viewRotation[2], -(float)viewRotation[5], -(float)viewRotation[8]);
        var swUpVector = new Float3(-(float)viewRotation[1], -(float)viewRotation[4], -(float)viewRotation[7]);

        CameraData cameraData = CameraUtils.CreateCamera(new CameraProps
        {
            BoxCenter = ExchangeBasicTypesConverter.Convert(bbox.GetCenter()),
            DiagonalLength = bbox.GetDiagonalLength(),
            ViewVector = ExchangeBasicTypesConverter.Convert(swViewVector),
            UpVector = ExchangeBasicTypesConverter.Convert(swUpVector),
            AspectRatio = ExchangeBasicTypesConverter.Convert(aspectRatio),
            Name = name,
        });

        return _swCameraBuilder.BuildCamera(cameraData);
    }

    public CameraDataModel BuildCameraFromSWCamera(ICamera swCamera)
    {
        string cameraName = ((Feature)swCamera).Name;
        // A zero or negative aspect ratio falls back to 11 by 8.5; a ratio of 1.5 becomes (1.5,
        // 1).
        var aspectRatio = swCamera.AspectRatio <= 0 ? new Float2(11f, 8.5f) : new Float2(swCamera.AspectRatio, 1);
        var cameraData = new CameraDataModel
        {
            Enabled = true,
            CameraType = swCamera.Perspective ? Daldarix.Common.Base.Types.CameraTypes.Perspective : Daldarix.Common.Base.Types.CameraTypes.Ortho,
            PerspectiveVFieldOfView = (float)swCamera.FieldOfViewAngle,
            AllowUnderGround = true,
            IsLocked = swCamera.LockCameraPosition,
            AspectRatio = aspectRatio,
            Name = cameraName
        };

        var swTarget = swCamera.TargetPointPosition;
        var swPosition = swCamera.GetPosition();
        var swUpVector = swCamera.GetUpVector();

        // Only the first three entries of each array are read, and each double is narrowed to
        // float.
        var target = new Float3((float)swTarget.ArrayData[0], (float)swTarget.ArrayData[1], (float)swTarget.ArrayData[2]);
        var position = new Float3((float)swPosition.ArrayData[0], (float)swPosition.ArrayData[1], (float)swPosition.ArrayData[2]);
        var upVector = new Float3((float)swUpVector.ArrayData[0], (float)swUpVector.ArrayData[1], (float)swUpVector.ArrayData[2]);

        // LookAt sets the camera's placement from these three points after the lens and name
        // properties above have been assigned.
        cameraData.LookAt(position, target, upVector);
        return cameraData;
    }
}
