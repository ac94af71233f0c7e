/*
 * Describes the camera a shadow map is rendered from and holds the render targets that store its
 * results. CompleteMatrix combines the stored view matrix with a square-aspect projection chosen
 * by CameraType. DropTexture and DisposeTexture release the targets at two strengths: the first
 * keeps the RenderTarget objects referenced, the second disposes them and clears the fields.
 */
using System;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Pass
{
  public class ShadowMap : IShadowMap
  {
    /// <summary>
    /// Camera defaults are an identity view, a perspective projection with vertical field of view
    /// 1.0, a near plane of 0.1 and a far plane of 1000, and none of the setters check these
    /// values.
    /// </summary>
    private Matrix34 viewMatrix = Matrix34.Identity;

    private float perspectiveVFov = 1.0f;
    private float orthoHeight = 1.0f;
    private float nearPlane = 0.1f;
    private float farPlane = 1000.0f;
    private CameraTypes cameraType = CameraTypes.Perspective;
    private  RenderTarget opaqueDepthMap;
    private RenderTarget transparentDepthMap;
    private RenderTarget transparentColorMap;
    private RenderTarget edgeMap;

    public Matrix34 ViewMatrix
    {
      get
      {
        return this.viewMatrix;
      }

      set
      {
        this.viewMatrix = value;
      }
    }

    public float PerspectiveVFov
    {
      get
      {
        return this.perspectiveVFov;
      }

      set
      {
        this.perspectiveVFov = value;
      }
    }

    public float OrthoHeight
    {
      get
      {
        return this.orthoHeight;
      }

      set
      {
        this.orthoHeight = value;
      }
    }

    public float NearPlane
    {
      get
      {
        return this.nearPlane;
      }

      set
      {
        this.nearPlane = value;
      }
    }

    public float FarPlane
    {
      get
      {
        return this.farPlane;
      }

      set
      {
        this.farPlane = value;
      }
    }

    public CameraTypes CameraType
    {
      get
      {
        return this.cameraType;
      }

      set
      {
        this.cameraType = value;
      }
    }

    public RenderTarget OpaqueDepthMap
    {
      get
      {
        return this.opaqueDepthMap;
      }

      set
      {
        this.opaqueDepthMap = value;
      }
    }

    public RenderTarget TransparentDepthMap
    {
      get
      {
        return this.transparentDepthMap;
      }

      set
      {
        this.transparentDepthMap = value;
      }
    }

    public RenderTarget TransparentColorMap
    {
      get
      {
        return this.transparentColorMap;
      }

      set
      {
        this.transparentColorMap = value;
      }
    }

    public RenderTarget EdgeMap
    {
      get
      {
        return this.edgeMap;
      }

      set
      {
        this.edgeMap = value;
      }
    }

    public Matrix44 CompleteMatrix
    {
      get
      {
        // Aspect ratio is fixed at 1.0, so the projection assumes a square map; any CameraType
        // other than Perspective takes the orthographic branch, which uses OrthoHeight in place of
        // the field of view, and in both branches the view matrix is the first argument to
        // Multiply and the projection the second.
        if (this.CameraType == CameraTypes.Perspective)
        {
          return Matrix44.Multiply(this.ViewMatrix, Matrix44.PerspectiveFov(this.PerspectiveVFov, 1.0f, this.NearPlane, this.FarPlane));
        }
        else
        {
          return Matrix44.Multiply(this.ViewMatrix, Matrix44.OrthoProjection(this.OrthoHeight, 1.0f, this.NearPlane, this.FarPlane));
        }
      }
    }

    /// <summary>
    /// Calls DisposeDirectXTexture on each non-null target but leaves all four fields set, so the
    /// same RenderTarget objects stay reachable afterwards.
    /// </summary>
    public void DropTexture()
    {
      if (this.OpaqueDepthMap != null)
      {
        this.OpaqueDepthMap.DisposeDirectXTexture();
      }

      if (this.EdgeMap != null)
      {
        this.EdgeMap.DisposeDirectXTexture();
      }

      if (this.TransparentDepthMap != null)
      {
        this.TransparentDepthMap.DisposeDirectXTexture();
      }

      if (this.TransparentColorMap != null)
      {
        this.TransparentColorMap.DisposeDirectXTexture();
      }
    }

    /// <summary>
    /// Disposes each non-null target and nulls its field, so a second call finds nothing to do and
    /// a later DropTexture does nothing until new targets are assigned.
    /// </summary>
    public void DisposeTexture()
    {
      if (this.OpaqueDepthMap != null)
      {
        this.OpaqueDepthMap.Dispose();
        this.OpaqueDepthMap = null;
      }

      if (this.EdgeMap != null)
      {
        this.EdgeMap.Dispose();
        this.EdgeMap = null;
      }

      if (this.TransparentDepthMap != null)
      {
        this.TransparentDepthMap.Dispose();
        this.TransparentDepthMap = null;
      }

      if (this.TransparentColorMap != null)
      {
        this.TransparentColorMap.Dispose();
        this.TransparentColorMap = null;
      }
    }
  }
}
