/*
 * Holds the render settings for one draw, covering depth test and write, colour and alpha
 * blending, alpha test, wireframe, shadows, cutting planes, transparency sorting and billboarding.
 * The property initializers set the defaults. Materials change the blend fields through their
 * ModifyDrawState overrides. Incorporate layers a model's settings on top. Clone returns a shallow
 * memberwise copy.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Material
{
	public class DrawState : ICloneable
	{
		public bool EnableDepthTest { get; set; } = true;
		public bool EnableDepthWrite { get; set; } = true;
		public Compare DepthFunction { get; set; } = Compare.LessEqual;
		public bool ControlDepthTest { get; set; }
		public bool DrawLast { get; set; }
		public Visibility VisibilityMode { get; set; } = Visibility.All;
		public bool EnableAlphaTest { get; set; }

		public Blend SourceBlend { get; set; } = Blend.SourceAlpha;
		public Blend DestinationBlend { get; set; } = Blend.InvSourceAlpha;
		public BlendOperation BlendOperation { get; set; } = BlendOperation.Add;
		public Blend AlphaSourceBlend { get; set; } = Blend.InvDestinationAlpha;
		public Blend AlphaDestinationBlend { get; set; } = Blend.One;
		public BlendOperation AlphaBlendOperation { get; set; } = BlendOperation.Add;

		/// <summary>
		/// Default threshold is 1/128 = 0.0078125, compared with AlphaTestFunction Less.
		/// </summary>
		public float AlphaTestThreshold { get; set; } = 1.0f / 128.0f;
		public Compare AlphaTestFunction { get; set; } = Compare.Less;

		public Color4 BlendColor { get; set; } = Color4.White;
		public bool ForceWireframe { get; set; }

		public bool ReceiveShadows { get; set; } = true;
		public bool CastShadows { get; set; } = true;
		public bool EnableCuttingPlanes { get; set; } = true;
		public TransparencySortingOrder TransparencySortingOrder { get; set; } = TransparencySortingOrder.Normal;

		public bool Billboard { get; set; }
		public SharpDX.Direct3D11.ColorWriteMaskFlags EnableColorWrite { get; set; } = SharpDX.Direct3D11.ColorWriteMaskFlags.All;
		public bool EnableAlphaColorModulation { get; set; }

        public int DepthBias { get; set; } = 0;
        public float OpacityMultiplier { get; set; } = 1.0f;

		/// <summary>
		/// Visibility and wireframe change only when the model forces them, and wireframe can only
		/// be switched on here, never off. Sorting order is taken from the model only while this
		/// one is still Normal, so a non-Normal order set earlier wins. ReceiveShadows and
		/// Billboard are always overwritten by the model's values.
		/// </summary>
		public void Incorporate(ModelDrawState mds)
		{
			if (mds.ForceCull)
				this.VisibilityMode = mds.ForceVisibilityMode;
			if (mds.ForceWireframe)
				this.ForceWireframe = true;
			if (this.TransparencySortingOrder == TransparencySortingOrder.Normal)
				this.TransparencySortingOrder = mds.TransparencySortingOrder;
			this.ReceiveShadows = mds.ReceiveShadows;
			this.Billboard = mds.Billboard;
		}

		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
