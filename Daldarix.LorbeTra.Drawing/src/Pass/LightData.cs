/*
 * Holds the parameters of one light as plain mutable state: each property reads or writes its own
 * backing field with no validation or side effect, so whatever a caller assigns is what readers of
 * ILightData later get back, and unset fields keep the defaults given below.
 */
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using System;
using SharpDX;
namespace Daldarix.LorbeTra.Drawing.Pass
{
  public class LightData : ILightData
  {
    /// <summary>
    /// Each instance gets a fresh Guid when constructed, but the setter can replace it, so two
    /// instances share an ID only if a caller copies one over.
    /// </summary>
    private Guid lightID = Guid.NewGuid();
    private LightType lightType;

    private Float3 lightPosition = Float3.Origin;

    private Float3 lightDirection = Float3.YAxis;

    /// <summary>
    /// Intensity starts as the all-zero vector in all four components and keeps that value until a
    /// caller assigns one.
    /// </summary>
    private Float4 lightIntensity = Float4.Origin;

    private Float3 lightFocus = Float3.Origin;

    private Float2 lightSamplePoint = Float2.Origin;
    /// <summary>
    /// The spot angles default to 0.6 and 0.7, minimum below maximum, but the setters accept any
    /// pair, including a minimum above the maximum.
    /// </summary>
    private float spotLightMinAngle = 0.6f;
    private float spotLightMaxAngle = 0.7f;

    private Float3 lightAttenuation = Float3.ZAxis;

    public Guid LightID
    {
      get
      {
        return this.lightID;
      }

      set
      {
        this.lightID = value;
      }
    }

    public LightType LightType
    {
      get
      {
        return this.lightType;
      }

      set
      {
        this.lightType = value;
      }
    }

    public Float3 LightPosition
    {
      get
      {
        return this.lightPosition;
      }

      set
      {
        this.lightPosition = value;
      }
    }

    public Float3 LightFocus
    {
      get
      {
        return this.lightFocus;
      }

      set
      {
        this.lightFocus = value;
      }
    }

    public Float4 LightIntensity
    {
      get
      {
        return this.lightIntensity;
      }

      set
      {
        this.lightIntensity = value;
      }
    }

    public Float2 LightSamplePoint
    {
      get
      {
        return this.lightSamplePoint;
      }

      set
      {
        this.lightSamplePoint = value;
      }
    }

    public float SpotLightMinAngle
    {
      get
      {
        return this.spotLightMinAngle;
      }

      set
      {
        this.spotLightMinAngle = value;
      }
    }

    public float SpotLightMaxAngle
    {
      get
      {
        return this.spotLightMaxAngle;
      }

      set
      {
        this.spotLightMaxAngle = value;
      }
    }

    public Float3 LightDirection
    {
      get
      {
        return this.lightDirection;
      }

      set
      {
        this.lightDirection = value;
      }
    }

    public Float3 LightAttenuation
    {
      get
      {
        return this.lightAttenuation;
      }

      set
      {
        this.lightAttenuation = value;
      }
    }
  }
}
