/*
 * Computes a uniform scale factor that brings a model instance's longest world-space bounding-box
 * edge into a minimum-to-maximum range, then applies it to the instance's mesh offset through the
 * undo/redo manager. The short AutoScale overload reads the range and the power-of-ten choice from
 * user settings and passes them to the full overload. The range is validated before any work. The
 * factor is either the exact ratio that puts the edge on the nearer limit, or a power of ten found
 * by stepping tenfold until the edge fits.
 */
using System;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.LorbeTra.Manipulate.Operations
{
  public class ModelScaleOperator : IModelScaleOperator
  {
    private readonly IModelHelpers modelHelpers;
    private readonly IUndoRedoManager undoRedoManager;
    private readonly IUserSettings userSettings;

    public ModelScaleOperator(
      IModelHelpers modelHelpers,
      IUndoRedoManager undoRedoManager,
      IUserSettings userSettings)
    {
      this.modelHelpers = modelHelpers;
      this.userSettings = userSettings;
      this.undoRedoManager = undoRedoManager;
    }

    public float AutoScale(IModelInstanceDataModel model)
    {
      return this.AutoScale(
        model,
        this.userSettings.AutoSizeMinLongestEdge,
        this.userSettings.AutoSizeMaxLongestEdge,
        this.userSettings.AutoSizeUsingPowerOfTenFactors);
    }

    public float AutoScale(
      IModelInstanceDataModel model,
      float minLongestEdgeSize,
      float maxLongestEdgeSize,
      bool restrictToPowerOfTenFactors)
    {
      VerifyArgumentValidity(minLongestEdgeSize, maxLongestEdgeSize, restrictToPowerOfTenFactors);

      var boundingBox = this.modelHelpers.GetModelInstanceWorldSpaceBoundingBox(model);
      var scaleValue = this.GetAutoScaleScale(
        model.MeshOffset, boundingBox.GetBoundingBox(),
        minLongestEdgeSize, maxLongestEdgeSize, restrictToPowerOfTenFactors);
      // The new offset is the old offset times a uniform scale matrix, set through ChangeProperty
      // under the name "MeshOffset". The factor is returned and is 1 when the size already fits.
      var matrixScale = Matrix34.Scale(scaleValue);
      this.undoRedoManager.ChangeProperty(model, "MeshOffset", model.MeshOffset * matrixScale);
      return scaleValue;
    }

    /// <summary>
    /// Without the power-of-ten restriction, this scales only as far as the nearer limit, so the
    /// result lands exactly on minLongestEdgeSize or maxLongestEdgeSize.
    /// </summary>
    private float GetAutoScaleScale(
      Matrix34 initialMatrix, AxisAlignedBoundingBox boundingBox,
      float minLongestEdgeSize, float maxLongestEdgeSize, bool restrictToPowerOfTenFactors)
    {
      VerifyArgumentValidity(minLongestEdgeSize, maxLongestEdgeSize, restrictToPowerOfTenFactors);

      if (restrictToPowerOfTenFactors)
      {
        return GetAutoScaleMatrixUsingPowersOfTen(initialMatrix, boundingBox, minLongestEdgeSize, maxLongestEdgeSize);
      }

      var boundingBoxMaxEdge = boundingBox.GetMaxEdgeSize();
      // An empty or flat box has no usable size, and returning 1 avoids dividing by zero below.
      if (boundingBoxMaxEdge <= 0)
      {
        return 1.0f;
      }

      if ((minLongestEdgeSize <= boundingBoxMaxEdge) && (maxLongestEdgeSize >= boundingBoxMaxEdge))
      {
        return 1.0f;
      }

      // Example with min 2 and max 10: an edge of 0.5 gives 2 / 0.5 = 4, and an edge of 50 gives
      // 10 / 50 = 0.2.
      if (boundingBoxMaxEdge < minLongestEdgeSize)
      {
        return minLongestEdgeSize / boundingBoxMaxEdge;
      }
      return maxLongestEdgeSize / boundingBoxMaxEdge;
    }

    /// <summary>
    /// Both limits must be positive and min must not exceed max. With the power-of-ten restriction,
    /// max must also be at least ten times min.
    /// </summary>
    private static void VerifyArgumentValidity(
      float minLongestEdgeSize, float maxLongestEdgeSize, bool restrictToPowerOfTenFactors)
    {
      if ((minLongestEdgeSize <= 0.0f) || (maxLongestEdgeSize <= 0.0f))
      {
        throw new ArgumentOutOfRangeException(
          "minLongestEdgeSize and maxLongestEdgeSize must be " +
          "positive values");
      }

      if (minLongestEdgeSize > maxLongestEdgeSize)
      {
        throw new ArgumentOutOfRangeException(
          "minLongestEdgeSize must not be greater than maxLongestEdgeSize");
      }

      if (restrictToPowerOfTenFactors)
      {
        // A window at least a decade wide means one tenfold step can never jump clean over it,
        // which is what lets the stepping loop below stop.
        if ((minLongestEdgeSize == maxLongestEdgeSize) ||
            ((maxLongestEdgeSize / minLongestEdgeSize) < 10.0f))
        {
          throw new ArgumentOutOfRangeException(
            "When restrictToPowerOfTenFactors is true, maxLongestEdgeSize must " +
            "be at least ten times minLongestEdgeSize");
        }
      }
    }

    private static float GetAutoScaleMatrixUsingPowersOfTen(
      Matrix34 initialMatrix, AxisAlignedBoundingBox boundingBox,
      float minLongestEdgeSize, float maxLongestEdgeSize)
    {
      var boundingBoxMaxEdge = boundingBox.GetMaxEdgeSize();
      if (boundingBoxMaxEdge <= 0)
      {
        return 1.0f;
      }

      // The flag is true when the edge is below the minimum. In that case the step is 10 and the
      // size grows; otherwise the step is 0.1 and the size shrinks.
      var needToScaleDown = boundingBoxMaxEdge < minLongestEdgeSize;
      if (needToScaleDown || (boundingBoxMaxEdge > maxLongestEdgeSize))
      {
        var scalingFactor = 1.0f;
        var autoScaledSize = boundingBoxMaxEdge;
        // Determine what scale factor we need to use to bring the scaled size
        // down (or up) into the supported range, and incrementally scale the
        // size by that factor until it is within range.
        var stepFactor = needToScaleDown ? 10 : 0.1f;
        // Example with min 1 and max 100: an edge of 0.03 steps to 0.3 and then 3, giving a factor
        // of 100. An edge of 2500 steps to 250 and then 25, giving 0.01.
        do
        {
          autoScaledSize = autoScaledSize * stepFactor;
          scalingFactor = scalingFactor * stepFactor;
        }
        while ((autoScaledSize < minLongestEdgeSize) || (autoScaledSize > maxLongestEdgeSize));

        return scalingFactor;
      }
      return 1.0f;
    }
  }
}
