/*
 * Keeps an ordered list of lights, each paired with an optional shadow map set and a cached scalar
 * contribution at the world origin, and hands them to drawing code as per-light arrays and
 * queries. Lights come in through AddLight, either directly or through the Create helpers, which
 * work out the origin contribution once and insert at the front. The Get array methods copy one
 * field per light in list order, so index i means the same light in every array and in every
 * shadow query. AmplifyLighting scales the stored intensity and the cached contribution together.
 * The scene and light set Guids are only stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Base;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	public class DrawingLighting : IDrawingLighting, IDisposable
	{

		/// <summary>
		/// One entry per added light; LightContributionAtOrigin is set when the light is added and
		/// changed afterwards only by AmplifyLighting.
		/// </summary>
		private class LightUsageData
		{
			public ILightData LightData;
			public IShadowMapSet ShadowMapSet;
			public float LightContributionAtOrigin;
		}
		private readonly List<LightUsageData> lights = new List<LightUsageData>();
		private IDrawingState drawingState;

		private Guid currentLightSetGuid = Guid.Empty;
		private Guid currentSceneGuid = Guid.Empty;

		public DrawingLighting(IDrawingState drawingState)
		{
			this.drawingState = drawingState;
		}

		public Guid LightSetGuid
		{
			get { return currentLightSetGuid; }
			set { currentLightSetGuid = value; }
		}

		public Guid SceneGuid
		{
			get { return currentSceneGuid; }
			set { currentSceneGuid = value; }
		}

		public void AddLight(ILightData light, IShadowMapSet shadowmapset)
		{
			LightUsageData data = new LightUsageData();
			data.LightData = light;
			data.ShadowMapSet = shadowmapset;

			// For filtering lights, we need the light contribution at the origin
			data.LightContributionAtOrigin = ComputeLightContributionAtOrigin(data.LightData);

			// Inserting at index 0 puts the newest light first and moves every earlier light up by
			// one index.
			lights.Insert(0, data);
		}

		public void CreatePointLight(Float3 location, Float4 intensity, IShadowMapSet shadows)
		{
			ILightData data = new LightData();
			data.LightIntensity = intensity;
			data.LightPosition = location;
			data.LightType = LightType.Point;

			AddLight(data, shadows);
		}

		public void CreateDirectionalLight(Float3 direction, Float4 intensity, IShadowMapSet shadows)
		{
			ILightData data = new LightData();
			data.LightIntensity = intensity;
			data.LightDirection = direction;
			data.LightType = LightType.Directional;

			AddLight(data, shadows);
		}

		public void CreateEnvironmentSampleLight(Float3 direction, IShadowMapSet shadows)
		{
			ILightData lightdata = new LightData();
			// With zero intensity, W is 0, so the cached origin contribution also comes out as 0.
			lightdata.LightIntensity = new Float4(0, 0, 0, 0);
			lightdata.LightDirection = direction;
			lightdata.LightType = LightType.EnvironmentSample;

			AddLight(lightdata, shadows);
		}

		/// <summary>
		/// The target works out its own origin contribution from the light data, so any earlier W
		/// scaling is carried over. An index outside the list throws from List.
		/// </summary>
		public void CopyLightInto(IDrawingLighting t, int index)
		{
			t.AddLight(lights[index].LightData, lights[index].ShadowMapSet);
		}

		/// <summary>
		/// Only the W component is scaled and RGB is kept. The contribution is linear in W, so
		/// scaling the cache by the same factor matches a fresh computation: W 2 with p 1.5 gives
		/// 3, and the cache also grows by 1.5 times.
		/// </summary>
		public void AmplifyLighting(float p)
		{
			for (int i = 0; i < lights.Count; ++i)
			{
				Float4 intensity = lights[i].LightData.LightIntensity;
				intensity.W *= p;
				lights[i].LightData.LightIntensity = intensity;
				lights[i].LightContributionAtOrigin *= p;
			}
		}

		public void ClearLights()
		{
			lights.Clear();
		}
		public bool LightHasShadow(int index)
		{
			// An index outside the list or a light without a shadow map set returns false instead
			// of throwing.
			if (index < 0 || index >= lights.Count || lights[index].ShadowMapSet == null)
				return false;

			// UseCubeMap picks which map is checked, so a cube set without a usable cube map
			// returns false even if its normal map is usable.
			if (lights[index].ShadowMapSet.UseCubeMap)
			{
				if (lights[index].ShadowMapSet.CubeShadowMap.CubeMap != null &&
					lights[index].ShadowMapSet.CubeShadowMap.CubeMap.IsUsableTexture())
				{
					return true;
				}
			}
			else
			{
				if (lights[index].ShadowMapSet.NormalShadowMap.OpaqueDepthMap != null &&
					lights[index].ShadowMapSet.NormalShadowMap.OpaqueDepthMap.IsUsableTexture())
				{
					return true;
				}
			}
			return false;
		}
		public bool AnyLightHasShadow()
		{
			for (int i = 0; i < lights.Count; ++i)
			{
				if (lights[i].ShadowMapSet != null)
				{
					if (lights[i].ShadowMapSet.UseCubeMap &&
						lights[i].ShadowMapSet.CubeShadowMap.CubeMap != null &&
						lights[i].ShadowMapSet.CubeShadowMap.CubeMap.IsUsableTexture())
					{
						return true;
					}
					if (lights[i].ShadowMapSet.NormalShadowMap.OpaqueDepthMap != null &&
						lights[i].ShadowMapSet.NormalShadowMap.OpaqueDepthMap.IsUsableTexture())
					{
						return true;
					}
				}
			}
			return false;
		}
		public LightType GetLightType(int index)
		{
			return lights[index].LightData.LightType;
		}

		public bool IsLightShadowOmnidirectional(int index)
		{
			// does not check if the cubemap texture itself has data in it
			return (lights[index].ShadowMapSet != null && lights[index].ShadowMapSet.UseCubeMap) ? true : false;
		}
		/// <summary>
		/// The caller must pass a valid index whose light has a shadow map set; neither is checked
		/// here.
		/// </summary>
		public bool IsLightShadowColored(int index)
		{
			// Cube shadows are never colored; a colored shadow needs both transparent maps to
			// exist and be usable.
			if (lights[index].ShadowMapSet.UseCubeMap)
				return false;

			// valid shadow map: the underlying auxillary textures must exist
			if (lights[index].ShadowMapSet.NormalShadowMap.TransparentDepthMap == null ||
				!lights[index].ShadowMapSet.NormalShadowMap.TransparentDepthMap.IsUsableTexture())
				return false;
			if (lights[index].ShadowMapSet.NormalShadowMap.TransparentColorMap == null ||
				!lights[index].ShadowMapSet.NormalShadowMap.TransparentColorMap.IsUsableTexture())
				return false;

			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private bool _disposed = false;
		/// <summary>
		/// Only marks the instance as disposed; the light list and shadow maps are left as they
		/// are.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true; // Indicate that the instance has been disposed.
		}
		/// <summary>
		/// Covers every light, whatever its type, so the length always equals NumLights.
		/// </summary>
		public Float3[] GetPointLightPositionsArray()
		{
			Float3[] positions = new Float3[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				positions[i] = lights[i].LightData.LightPosition;
			}
			return positions;
		}

		public Float3[] GetPointLightDirectionsArray()
		{
			Float3[] directions = new Float3[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				directions[i] = lights[i].LightData.LightDirection;
			}
			return directions;
		}

		public Float3[] GetPointLightAttenuationsArray()
		{
			Float3[] attenuations = new Float3[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				attenuations[i] = lights[i].LightData.LightAttenuation;
			}
			return attenuations;
		}

		public Float4[] GetPointLightLightsArray()
		{
			Float4[] _pointlights = new Float4[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				_pointlights[i] = lights[i].LightData.LightIntensity;
			}
			return _pointlights;
		}

		public Float2[] GetPointLightSpotAnglesArray()
		{
			Float2[] spotangles = new Float2[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				// The min angle is held at least 0.01 below the max so the two cosines differ: min
				// 0.5 and max 0.5 use 0.49, giving X about 0.882 and Y about 0.878. Angles go into
				// Math.Cos, so they are radians.
				float mincos = (float)Math.Min(lights[i].LightData.SpotLightMinAngle, lights[i].LightData.SpotLightMaxAngle - 0.01f);
				spotangles[i].X = (float)Math.Cos(mincos);
				spotangles[i].Y = (float)Math.Cos(lights[i].LightData.SpotLightMaxAngle);
			}
			return spotangles;
		}

		public float[] GetPointLightIntensitiesAtOrigin()
		{
			// this was cached at add lights
			float[] result = new float[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				result[i] = lights[i].LightContributionAtOrigin;
			}
			return result;
		}
		public Matrix44[] GetPointLightMatrixArray()
		{
			Matrix44[] result = new Matrix44[lights.Count];
			for (int i = 0; i < lights.Count; ++i)
			{
				// A light with no shadow map set keeps the default Matrix44 in its slot.
				if (lights[i] != null && lights[i].ShadowMapSet != null)
				{
					result[i] = lights[i].ShadowMapSet.NormalShadowMap.CompleteMatrix;
				}
			}
			return result;
		}
		/// <summary>
		/// An index at or past the end returns null, but a negative index throws from List.
		/// </summary>
		internal ILightData GetLightData(int lightindex)
		{
			if (lights.Count > lightindex)
			{
				return lights[lightindex].LightData;
			}
			return null;
		}
		public IShadowMapSet GetLightShadowMaps(int lightindex)
		{
			if (lights.Count > lightindex)
			{
				return lights[lightindex].ShadowMapSet;
			}
			return null;
		}
		public int NumLights
		{
			get { return lights.Count; }
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private float ComputeLightContributionAtOrigin(ILightData light)
		{
			// The result is W, times an attenuation factor for positional light types, divided by
			// 3.141; other types such as directional use W alone.
			float intensity = light.LightIntensity.W;

			if (light.LightType == LightType.Point ||
				light.LightType == LightType.Spot ||
				light.LightType == LightType.Cylinder ||
				light.LightType == LightType.Disc ||
				light.LightType == LightType.Rectangle)
			{
				// handle inverse falloff
				float dist = Float3.Distance2(light.LightPosition, Float3.Origin);
				// Clamping to 1 keeps the reciprocal terms no larger than their coefficients.
				// Example: with attenuation (0,0,1), dist 4 gives a factor of 0.25, and W 2 then
				// yields 2 × 0.25 / 3.141, about 0.159.
				dist = Math.Max(dist, 1.0f);
				float sqr = (float)Math.Sqrt(dist);
				float inverseLinearFalloff = light.LightAttenuation.X +
					light.LightAttenuation.Y * (1 / sqr) +
					light.LightAttenuation.Z * (1 / dist);

				intensity *= inverseLinearFalloff;
			}

			return intensity / 3.141f;
		}

	}
}
