using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using SharpDX;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using BaseTypes = Daldarix.Common.Base.Types;
using AssetInterfaces = Daldarix.Common.Interfaces.Asset;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	public class DrawableBakeData
	{
		public ITextureUsage BakedLightingAOMap { get; set; }
		public ITextureUsage BakedLightingSH1Map { get; set; }
		public ITextureUsage BakedLightingSH2Map { get; set; }
		public ITextureUsage BakedLightingSH3Map { get; set; }
		public ITextureUsage BakedLightingSH4Map { get; set; }
		public float BakeIntensity { get; set; }
	}

	[Serializable]
	public class DrawInstanceData : Dictionary<string, object>, ICloneable
	{
		public bool HasMatrix { get; set; }	

		//  We use a dictionary to store and manage various per instance data. This includes world matrices and
		//  potentially override material parameters.
		public Matrix34 WorldMatrix
		{
			get
			{
				// Without a stored matrix this returns identity, so HasMatrix, not this value,
				// tells whether a transform was set.
				if (ContainsKey("WorldMatrix"))
				{
					return (Matrix34)this["WorldMatrix"];
				}
				return Matrix34.Identity;
			}
			set
			{
				// Setting the matrix, even to identity, marks the instance as having a matrix.
				HasMatrix = true;
				if (ContainsKey("WorldMatrix"))
				{
					this["WorldMatrix"] = value;
				}
				else
				{
					Add("WorldMatrix", value);
				}
			}
		}

		/// <summary>Optional override for IDrawable.MeshWrapper</summary>
		public IMeshWrapper OverrideMeshWrapper { get; set; }

		
		/// <summary>Optional override for IDrawable.</summary>
		public DirectXMeshWrapper OverrideDirectXMeshWrapper { get; set; }


		//  This is not required, but have just included it as a push in the right direction. The underlying mechanism
		//  already enables us to call IDrawable SetConstant with any dictionary key name.
		public void AssignShaderConstant(string name, object data)
		{
			// Add throws if the name is already present, including "WorldMatrix". Use the indexer
			// to overwrite a value.
			Add(name, data);
		}


		/// <summary>
		/// The dictionary entries, HasMatrix and the mesh wrapper overrides are copied into the new instance. The stored values are the
		/// same object references, not copies.
		/// </summary>
		public object Clone()
		{
			DrawInstanceData data = new DrawInstanceData();
			foreach( KeyValuePair<string, object> keyval in this )
			{
				data.Add( keyval.Key, keyval.Value );
			}
			data.HasMatrix = HasMatrix;
			data.OverrideMeshWrapper = OverrideMeshWrapper;
			data.OverrideDirectXMeshWrapper = OverrideDirectXMeshWrapper;

			return data;
		}
	}
	
	public class DrawableInstancing : ICloneable
	{
		public List<DrawInstanceData> Instances { get; set; }

		public DrawableInstancing() 
		{
			Instances = new List<DrawInstanceData>();
		}

		public object Clone()
		{
			DrawableInstancing instance = new DrawableInstancing();
			foreach( DrawInstanceData data in this.Instances )
			{
				// Each instance is cloned, so the dictionaries are independent, but the values
				// stored in them are still shared.
				instance.Instances.Add( data.Clone() as DrawInstanceData );
			}
			return instance;
		}
	}

	/// <summary>
	/// This is an object which wraps the declaration of a set of drawables object required to render pixels for a given drawablepass
	/// category (e.g. all Opaquebody parts with meshes).
	/// </summary>
	public class DrawableSubListEntry : IDrawableSubListEntry, ICloneable
	{
		private readonly List<IDrawable> drawables = new List<IDrawable>();

		public List<IDrawable> Drawables { get { return drawables; } }

		public int DrawableCount { get { return drawables.Count; } }

		public object Clone()
		{
			DrawableSubListEntry newEntry = new DrawableSubListEntry();
			foreach (IDrawable drw in drawables)
			{
				// Each drawable is cloned through its own Clone, so the new list does not share
				// drawable objects with this one.
				newEntry.drawables.Add(drw.Clone() as IDrawable);
			}
			return newEntry;
		}

        /// <summary>
        /// Method to calculate a bounding box which contains all of the drawables individual transformed bounding boxes in this list.
        /// </summary>
        /// <param name="box">Resulting bounding box containing all of the drawables in this list.</param>
        /// <returns>True on succes, false on failure (i.e. if the list is empty).</returns>
        public bool GetOverallBoundingBox(out OrientedBox box)
        {
            // Callers must check the return value, because the default box is not a real bound.
            if( drawables.Count == 0 )
            {
                box = new OrientedBox();
                return false;
            }
            if( drawables.Count == 1 )
            {
                // A single drawable without a mesh yields no box, the same as an empty list.
                if( drawables[ 0 ].MeshWrapper.HasMesh() )
                {
                    box = drawables[ 0 ].TransformedBoundingBox;
                    return true;
                }
                else
                {
                    box = new OrientedBox();
                    return false;
                }
            }
            // Drawables without a mesh are skipped. The first drawable with a mesh seeds the box,
            // so a list where none has a mesh returns false and an empty box.
            bool foundAValidBox = false;
            box = new OrientedBox();
            foreach( IDrawable drw in drawables )
            {
                if( drw.MeshWrapper.HasMesh() )
                {
                    if( foundAValidBox == false )
                    {
                        foundAValidBox = true;
                        box = drw.TransformedBoundingBox;
                    }
                    else
                    {
                        // Get a bounding box in the parent's local space
                        OrientedBox newBox = drw.TransformedBoundingBox;
                        AxisAlignedBoundingBox local = box.GetBoundingBox();
                        // Each further box is merged as its axis-aligned extent, so the result is
                        // axis-aligned with an identity matrix and may be larger than the tightest
                        // oriented fit. For example, boxes spanning x 0..1 and x 3..4 give x 0..4.
                        local.Union( newBox.GetBoundingBox() );
                        // It's already axis-aligned so we don't have to apply any further matrix transformation to get the local space point values
                        box = new OrientedBox( local, Matrix34.Identity );
                    }
                }
            }
            return foundAValidBox;
        }

		/// <summary>
		/// This returns true if at least one drawable has a non-empty part guid. An empty list
		/// returns false.
		/// </summary>
		public bool HasValidPartGuid()
		{
			foreach( IDrawable drw in drawables )
			{
				if( drw.PartNodeGuid != Guid.Empty )
				{
                    return true;
				}
			}

			return false;
		}
	}

    /// <summary>
    /// These categories are registered with the drawabledistributor, and used to add IDrawable objects to the appropriate sublist, which
    /// then affects how they get drawn.
    /// </summary>
    public static class DrawableSubListCategories
    {
		public static readonly DrawableSubListCategory Background2D = null;
		public static readonly DrawableSubListCategory RenderDisplay = null;
		public static readonly DrawableSubListCategory Opaques = null;
		public static readonly DrawableSubListCategory NoDepthObjects = null;
		public static readonly DrawableSubListCategory SeparateDepthObjects = null;
		public static readonly DrawableSubListCategory SeparateDepthObjectsBlended = null;
		public static readonly DrawableSubListCategory Volumes = null;
		public static readonly DrawableSubListCategory ForegroundPlate = null;
		public static readonly DrawableSubListCategory TwoDimensional = null;
		public static readonly DrawableSubListCategory FullscreenNoise = null;
        public static readonly DrawableSubListCategory OpaqueDecals = null;
		public static readonly DrawableSubListCategory Overlay = null;
		//  Transparents is kept for backwards compatibility
		public static DrawableSubListCategory Transparents { get { return (GetTransparencySubListCategory(TransparencySortingOrder.OrderIndependentTransparency)); } }

		public static readonly DrawableSubListCategory Background3D = null;
		public static readonly DrawableSubListCategory BackgroundShadow = null;
		public static readonly DrawableSubListCategory GroundGrid = null;
		public static readonly DrawableSubListCategory RenderSafe = null;
		public static readonly DrawableSubListCategory RenderDisplayBlended = null;
		private static readonly Dictionary<TransparencySortingOrder, DrawableSubListCategory> TransparencyCategories = new Dictionary<TransparencySortingOrder, DrawableSubListCategory>();
		private static readonly Dictionary<TransparencySortingOrder, DrawableSubListCategory> TransparentDecalCategories = new Dictionary<TransparencySortingOrder, DrawableSubListCategory>();

		public static DrawableSubListCategory GetTransparencySubListCategory(TransparencySortingOrder transsortingorder)
		{
			DrawableSubListCategory category = null;
			// If the order is unknown, TryGetValue leaves category null, so the caller receives
			// null.
			TransparencyCategories.TryGetValue(transsortingorder, out category);
			return category;
		}

		public static DrawableSubListCategory GetTransparentDecalSubListCategory(TransparencySortingOrder transsortingorder)
		{
			DrawableSubListCategory category = null;
			TransparentDecalCategories.TryGetValue(transsortingorder, out category);
			return category;
		}

		/// <summary>
		/// This builds every category once per process. Any category read before this constructor
		/// has run would be null, which is why the fields start out as null.
		/// </summary>
		static DrawableSubListCategories()
		{
			// A negative priority places this category before Opaques (0).
			Background2D = new DrawableSubListCategory("Background2D", -10);
			Background2D.ScreenSpaceDrawing = true;
			Background2D.PreventScreenSpaceShifting = true;
			Background2D.DisableMaterialOverrides = true;

			RenderDisplay = new DrawableSubListCategory("Raytracer", -8);
			RenderDisplay.ScreenSpaceDrawing = true;
			RenderDisplay.PreventScreenSpaceShifting = true;
			RenderDisplay.DisableMaterialOverrides = true;
            RenderDisplay.EnableAlphaBlending = true;

			RenderDisplayBlended = new DrawableSubListCategory("RaytracerBlended", 20);
			RenderDisplayBlended.ScreenSpaceDrawing = true;
			RenderDisplayBlended.PreventScreenSpaceShifting = true;
			RenderDisplayBlended.DisableMaterialOverrides = true;
			RenderDisplayBlended.EnableAlphaBlending = true;

			Background3D = new DrawableSubListCategory("Background 3D", -5);
			Background3D.EnableAlphaBlending = false;

			BackgroundShadow = new DrawableSubListCategory("Background Shadow", -4);
			BackgroundShadow.EnableAlphaBlending = true;

			GroundGrid = new DrawableSubListCategory("Scene Grid", -3);
			GroundGrid.ScreenSpaceDrawing = false;
			// The grid draws without a depth test, so the scene geometry drawn after it at higher
			// priorities covers it.
			GroundGrid.DisableDepthTest = true;
			GroundGrid.EnableAlphaBlending = true;

            Opaques		    = new DrawableSubListCategory("Opaques",    0);
			// Decals draw in reverse insertion order, so the decal added last is drawn first.
			OpaqueDecals    = new DrawableSubListCategory("Opaque Decals", 2, DrawableSortTypes.ReverseInsertionOrder);
			OpaqueDecals.EnableAlphaBlending = true;

			// One transparency category and one transparent decal category are made for each
			// sorting order. Both lookups therefore return null only for values outside the enum.
			foreach (TransparencySortingOrder transsorting in Enum.GetValues(typeof(TransparencySortingOrder)))
			{
				// An enum value with no case keeps priority 0, the same value Opaques uses.
				int rendersubpipiority = 0;
				switch (transsorting)
				{
					case TransparencySortingOrder.BackToFront: { rendersubpipiority = 5; break; }
					case TransparencySortingOrder.HatchTransparency: { rendersubpipiority = 8; break; }
					case TransparencySortingOrder.OrderIndependentTransparency: { rendersubpipiority = 10; break; }
					case TransparencySortingOrder.FrontToBack: { rendersubpipiority = 12; break; }
					case TransparencySortingOrder.NoSorting: { rendersubpipiority = 15; break; }
				}
				// The priority sets the draw order between categories, lowest first. Transparents
				// therefore fall between Opaque Decals (2) and Volumes (19).
				DrawableSubListCategory cat = new DrawableSubListCategory("Transparents (" + transsorting.ToString() + ")", rendersubpipiority, DrawableSortTypes.BackToFront);
				cat.EnableAlphaBlending = true;
				TransparencyCategories.Add(transsorting, cat);
				// Each transparent decal category sits one step above its transparency category,
				// so decals draw right after the surfaces they sit on. For example, BackToFront is
				// 5 and its decals are 6.
				DrawableSubListCategory Transertcat = new DrawableSubListCategory("Transparent Decals (" + transsorting.ToString() + ")", rendersubpipiority + 1, DrawableSortTypes.ReverseInsertionOrder);
				Transertcat.EnableAlphaBlending = true;
				TransparentDecalCategories.Add(transsorting, Transertcat);
			}

			Volumes = new DrawableSubListCategory("Volumes", 19);
			Volumes.EnableAlphaBlending = true;
			// A null SortingType leaves Volumes without a sort type of its own.
			Volumes.SortingType = null;
			Volumes.DisableMaterialOverrides = true;

			// This assignment replaces the RaytracerBlended instance created earlier. Code that
			// reads the field sees this second object.
			RenderDisplayBlended = new DrawableSubListCategory( "RaytracerBlended", 20 );
			RenderDisplayBlended.ScreenSpaceDrawing = true;
			RenderDisplayBlended.PreventScreenSpaceShifting = true;
			RenderDisplayBlended.DisableMaterialOverrides = true;
			RenderDisplayBlended.EnableAlphaBlending = true;

			NoDepthObjects = new DrawableSubListCategory("NoDepth", 21);
			NoDepthObjects.DisableDepthTest = true;
			NoDepthObjects.EnableAlphaBlending = true;

			ForegroundPlate = new DrawableSubListCategory("Foreground Plate", 23);
			ForegroundPlate.DisableDepthTest = true;
			ForegroundPlate.EnableAlphaBlending = true;
			ForegroundPlate.ScreenSpaceDrawing = true;
			ForegroundPlate.DisableMaterialOverrides = true;

			SeparateDepthObjects = new DrawableSubListCategory("SeparateDepth", 25);
			// Depth is cleared first, so these objects are tested only against each other and not
			// against the scene drawn before them.
			SeparateDepthObjects.ClearDepthBeforeDrawing = true;

			SeparateDepthObjectsBlended = new DrawableSubListCategory("SeparateDepthBlended", 27);
			SeparateDepthObjectsBlended.EnableAlphaBlending = true;

			RenderSafe = new DrawableSubListCategory("RenderSafe", 29);
			RenderSafe.ScreenSpaceDrawing = true;
			RenderSafe.PreventScreenSpaceShifting = true;
			RenderSafe.EnableAlphaBlending = true;
			RenderSafe.DisableMaterialOverrides = true;

			TwoDimensional = new DrawableSubListCategory("TwoDimensional", 30);
			TwoDimensional.ScreenSpaceDrawing = true;
			TwoDimensional.PreventScreenSpaceShifting = false;
			TwoDimensional.DisableDepthTest = true;
			TwoDimensional.EnableAlphaBlending = true;
			TwoDimensional.DisableMaterialOverrides = true;		// This will be over-ridden by the current material override but if present will be respected.

			FullscreenNoise = new DrawableSubListCategory("FullscreenNoise", 35);
			FullscreenNoise.ScreenSpaceDrawing = true;
			FullscreenNoise.PreventScreenSpaceShifting = true;
			FullscreenNoise.DisableDepthTest = true;
			FullscreenNoise.EnableAlphaBlending = true;
			FullscreenNoise.DisableMaterialOverrides = true;		// To make this stack nicely, don't change render states etc. Let the type shaders decide everything.

            Overlay = new DrawableSubListCategory("Overlays", 40);
			Overlay.ScreenSpaceDrawing = true;
			Overlay.PreventScreenSpaceShifting = true;
			Overlay.DisableDepthTest = true;
			Overlay.DisableMaterialOverrides = true;
			Overlay.EnableAlphaBlending = true;
		}
    }
}
