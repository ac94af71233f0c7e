/*
 * Holds what is needed to draw one mesh: material, mesh wrappers, part-local and world transforms,
 * draw state, lighting and picking identifiers, texture and shader data, and optional instancing.
 * Most members are plain stored properties; the logic lies in the bounding box, the normal matrix,
 * the cached pick colour, the texture-coordinate lookups and Clone. The texture-coordinate methods
 * treat an override mapping as one extra channel placed right after the mesh's own channels. Clone
 * copies the draw state, texture usage set, override mapping and instancing through their own
 * Clone methods and assigns the other copied fields directly.
 */
using System;
using System.Reflection;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.GeometryExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	[Obfuscation(Exclude = true)]
	public class Drawable : IDrawable, ICloneable
	{
		private UserMaterial material;

		private IMeshWrapper meshWrapper;

		private DirectXMeshWrapper directXMeshWrapper;

		private Matrix34 partLocalMatrix = Matrix34.Identity;

		private Matrix34 worldMatrix = Matrix34.Identity;

		private DrawState drawState = new DrawState();

		private bool useLocalLighting;

		private Guid localLightingGuid = Guid.Empty;

		private Guid partNodeGuid = Guid.Empty;

		private int pickIndex = -1;

		private IEnvironmentMapSet environmentMaps;

		private ITextureUsage planarReflectionMap;

		private TextureUsageSet textureUsageSet;

		private IGeneratedShaderSequence generatedShaderSequence;

		private TextureCoordinateMapping textureCoordinateMappingOverride;

		private bool isSymmetriedPart;

		private DrawableInstancing instancing;

		private Color4? pickColor;

		public OrientedBox TransformedBoundingBox
		{
			get
			{
				// Without instancing the mesh's local box is carried through the world matrix, so
				// the result can be rotated.
				if (instancing == null)
				{
					return new OrientedBox(MeshWrapper.BoundingBox, WorldMatrix);
				}
				// With instancing only the translation column d of the drawable and of each
				// instance is gathered, so rotation and scale of instances are ignored and the
				// result is axis-aligned with an identity matrix.
				AxisAlignedBoundingBox bbox = default(AxisAlignedBoundingBox);
				bbox.SetAccumulationStartValues();
				bbox.ExpandToInclude(WorldMatrix.d);
				foreach (DrawInstanceData instance in instancing.Instances)
				{
					bbox.ExpandToInclude(instance.WorldMatrix.d);
				}
				// Adding the mesh min and max widens the box by the mesh extents; for a mesh
				// spanning -1..2 on x and origins at 0 and 10, the result spans -1..12.
				bbox.min += MeshWrapper.BoundingBox.min;
				bbox.max += MeshWrapper.BoundingBox.max;
				return new OrientedBox(bbox, Matrix34.Identity);
			}
		}

		/// <summary>
		/// The translation is replaced by the origin before inverting, and the inverse is
		/// transposed; this inverse-transpose keeps normals perpendicular to surfaces under
		/// non-uniform scale.
		/// </summary>
		public Matrix34 NormalMatrix => Matrix34.Transpose(new Matrix34(WorldMatrix.a, WorldMatrix.b, WorldMatrix.c, Float3.Origin).Invert());

		public UserMaterial Material
		{
			get
			{
				return material;
			}
			set
			{
				material = value;
			}
		}

		public IMeshWrapper MeshWrapper
		{
			get
			{
				return meshWrapper;
			}
			set
			{
				meshWrapper = value;
			}
		}

		public DirectXMeshWrapper DirectXMeshWrapper
		{
			get
			{
				return directXMeshWrapper;
			}
			set
			{
				directXMeshWrapper = value;
			}
		}

		public Matrix34 PartLocalMatrix
		{
			get
			{
				return partLocalMatrix;
			}
			set
			{
				partLocalMatrix = value;
			}
		}

		public Matrix34 WorldMatrix
		{
			get
			{
				return worldMatrix;
			}
			set
			{
				worldMatrix = value;
			}
		}

		public int PickIndex
		{
			get
			{
				return pickIndex;
			}
			set
			{
				pickIndex = value;
			}
		}

		/// <summary>
		/// The colour is computed on first read and then cached, so changing PickIndex afterwards
		/// does not change it; an index of -1 gives white, any other index goes through
		/// Color4.IndexToColor.
		/// </summary>
		public Color4 PickColor
		{
			get
			{
				if (pickColor.HasValue)
				{
					return pickColor.Value;
				}
				pickColor = ((PickIndex == -1) ? Color4.White : Color4.IndexToColor(PickIndex));
				return pickColor.Value;
			}
		}

		public DrawState DrawState
		{
			get
			{
				return drawState;
			}
			set
			{
				drawState = value;
			}
		}

		public bool UseLocalLighting
		{
			get
			{
				return useLocalLighting;
			}
			set
			{
				useLocalLighting = value;
			}
		}

		public Guid LocalLightingGuid
		{
			get
			{
				return localLightingGuid;
			}
			set
			{
				localLightingGuid = value;
			}
		}

		public Guid PartNodeGuid
		{
			get
			{
				return partNodeGuid;
			}
			set
			{
				partNodeGuid = value;
			}
		}

		public IEnvironmentMapSet EnvironmentMaps
		{
			get
			{
				return environmentMaps;
			}
			set
			{
				environmentMaps = value;
			}
		}

		public ITextureUsage PlanarReflectionMap
		{
			get
			{
				return planarReflectionMap;
			}
			set
			{
				planarReflectionMap = value;
			}
		}

		public TextureUsageSet TextureUsageSet
		{
			get
			{
				return textureUsageSet;
			}
			set
			{
				textureUsageSet = value;
			}
		}

		public IGeneratedShaderSequence GeneratedShaderSequence
		{
			get
			{
				return generatedShaderSequence;
			}
			set
			{
				generatedShaderSequence = value;
			}
		}

		public TextureCoordinateMapping TextureCoordinateMappingOverride
		{
			get
			{
				return textureCoordinateMappingOverride;
			}
			set
			{
				textureCoordinateMappingOverride = value;
			}
		}

		public DrawableInstancing Instancing
		{
			get
			{
				return instancing;
			}
			set
			{
				instancing = value;
			}
		}

		public bool IsSymmetriedPart
		{
			get
			{
				return isSymmetriedPart;
			}
			set
			{
				isSymmetriedPart = value;
			}
		}

		public DrawableBakeData BakeData { get; set; }

		public IPickable Pickable { get; set; }

		public IGeometryExecutor GeometryExecutor { get; set; }

		public override string ToString()
		{
			return "Draw:" + MeshWrapper?.ToString() + ": " + Material?.ToString();
		}

		/// <summary>
		/// With no mesh this returns -1. With an override present every channel type maps to the
		/// extra channel whose index equals the mesh's channel count; a mesh with 2 channels gives
		/// 2. Otherwise the mesh's own source channel for the type is returned.
		/// </summary>
		public int GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel textureCoordinateType)
		{
			if (meshWrapper == null)
			{
				return -1;
			}
			if (textureCoordinateMappingOverride != null)
			{
				return meshWrapper.GetNumberOfTextureCoordinateChannels();
			}
			int result = meshWrapper.GetTextureCoordinateSourceChannel(textureCoordinateType);
			if (result != -1)
			{
				return result;
			}
			return -1;
		}

		/// <summary>
		/// Channels 0 up to count-1 come from the mesh, channel count itself means the override
		/// when one is set, and every other index, or a missing mesh, falls back to TransformUV.
		/// </summary>
		public TextureCoordinateGenerationEnum GetTextureCoordinateChannelGenerationType(int channel)
		{
			if (meshWrapper == null)
			{
				return TextureCoordinateGenerationEnum.TransformUV;
			}
			int numberOfTextureCoordinateChannels = meshWrapper.GetNumberOfTextureCoordinateChannels();
			if (channel >= 0 && channel < numberOfTextureCoordinateChannels)
			{
				return meshWrapper.GetTextureCoordinateGenerationEnum(channel);
			}
			// For a mesh with 3 channels and an override, channel 3 asks the override for its
			// generation type using the mesh.
			if (channel == numberOfTextureCoordinateChannels && textureCoordinateMappingOverride != null)
			{
				return textureCoordinateMappingOverride.GetMaterialHashEnumerationType(meshWrapper.Mesh);
			}
			return TextureCoordinateGenerationEnum.TransformUV;
		}

		/// <summary>
		/// Uses the same channel numbering as GetTextureCoordinateChannelGenerationType, returning
		/// null instead of a default.
		/// </summary>
		public TextureCoordinateMapping GetTextureCoordinateMapping(int channel)
		{
			if (meshWrapper == null)
			{
				return null;
			}
			int numberOfTextureCoordinateChannels = meshWrapper.GetNumberOfTextureCoordinateChannels();
			if (channel >= 0 && channel < numberOfTextureCoordinateChannels)
			{
				return meshWrapper.GetTextureCoordinateMapping(channel);
			}
			if (channel == numberOfTextureCoordinateChannels && textureCoordinateMappingOverride != null)
			{
				return textureCoordinateMappingOverride;
			}
			return null;
		}

		/// <summary>
		/// Tangents are available when the mesh can generate the tangent semantic at index 0, or
		/// when an override mapping exists, even if the mesh cannot.
		/// </summary>
		public bool CanGenerateTangents()
		{
			if (meshWrapper == null)
			{
				return false;
			}
			if (meshWrapper.CanGenerateSemantic(MeshComponent.Tangent, 0))
			{
				return true;
			}
			if (textureCoordinateMappingOverride != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The atlas coordinates are numbered right after the mesh's own texture coordinate
		/// channels, so a mesh with 2 channels gives index 2; -1 means no mesh, no mesh data or no
		/// atlas.
		/// </summary>
		public int GetAtlasTCCoordinateIndex()
		{
			if (meshWrapper == null || !meshWrapper.HasMesh())
			{
				return -1;
			}
			if (!meshWrapper.Mesh.HasAtlas)
			{
				return -1;
			}
			return meshWrapper.Mesh.TextureCoordinates.NumberOfChannels;
		}

		/// <summary>
		/// Fields not assigned below keep their constructor defaults in the new drawable.
		/// </summary>
		public object Clone()
		{
			Drawable drawable = new Drawable();
			drawable.material = material;
			drawable.meshWrapper = meshWrapper;
			drawable.worldMatrix = worldMatrix;
			// Copying the cached colour keeps the clone's PickColor equal to the original's even
			// though pickIndex is not copied.
			drawable.pickColor = pickColor;
			// The draw state is cloned so that changing the copy's state leaves the original
			// untouched; material, mesh wrapper and maps are assigned directly.
			drawable.drawState = drawState.Clone() as DrawState;
			drawable.useLocalLighting = useLocalLighting;
			drawable.localLightingGuid = localLightingGuid;
			drawable.partNodeGuid = partNodeGuid;
			drawable.environmentMaps = environmentMaps;
			drawable.Pickable = Pickable;
			drawable.planarReflectionMap = planarReflectionMap;
			// A null set stays null in the clone rather than being cloned.
			if (textureUsageSet != null)
			{
				drawable.textureUsageSet = textureUsageSet.Clone() as TextureUsageSet;
			}
			drawable.BakeData = BakeData;
			drawable.generatedShaderSequence = generatedShaderSequence;
			if (textureCoordinateMappingOverride != null)
			{
				drawable.textureCoordinateMappingOverride = textureCoordinateMappingOverride.Clone() as TextureCoordinateMappingProcedural;
			}
			drawable.partLocalMatrix = partLocalMatrix;
			// Instancing is cloned so the copy can change its instance list without altering the
			// original's bounding box input.
			if (instancing != null)
			{
				drawable.instancing = instancing.Clone() as DrawableInstancing;
			}
			return drawable;
		}
	}
}
