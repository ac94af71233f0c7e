using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Pass
{
    /// <summary>
    /// Holds the sublists a frame is drawn from and the pick-index bookkeeping. The Opaques,
    /// Transparents and TwoDimensional sublists always exist; any other category gets its sublist
    /// the first time something asks for it.
    /// </summary>
    public class DrawList : IDrawList, IDisposable
    {
        private readonly IDrawingState drawingState;
        /// <summary>
        /// Next pick index to hand out. It starts at 0 and only grows, so ClearObjects does not
        /// reuse indices.
        /// </summary>
        private int guidHashIndex;
        /// <summary>
        /// Maps a pick colour to its pickable. It stays null until PrepareGuidHash runs, and while
        /// it is null LookupGuidHash scans every drawable instead.
        /// </summary>
        private Dictionary<Color4, IPickable> guidHash;

        /// <summary>
        /// The list of sublists.  Listing them keyed by list category makes it easy to find
        /// one by a specific key without needing a specialized field stored on the class.
        /// </summary>
        /// <remarks>
        /// Note that this class only stores the list categories it currently has sublists for.
        /// </remarks>
        private readonly Dictionary<DrawableSubListCategory, IDrawableSubList> lists = new Dictionary<DrawableSubListCategory, IDrawableSubList>();

        public bool BuildPickingColorHash
        {
            get { return buildPickingColorHash; }
            set
            {
                // When false, each drawable with a pickable gets a fresh index, even if that
                // pickable already has one, and nothing is recorded in reverseGuidHash.
                buildPickingColorHash = value;
            }
        }
        private bool buildPickingColorHash = true;

        /// <summary>
        /// Makes every drawable of the same pickable share one pick index, and so one pick colour.
        /// </summary>
        private Dictionary<IPickable, int> reverseGuidHash = new Dictionary<IPickable, int>();

        public int NumberOfTotalObjects
        {
            get
            {
                var counter = 0;
                foreach (var list in lists.Values)
                    counter += list.DrawableCount;

                return counter;
            }
        }

        public IEnumerable<IDrawableSubList> Lists => lists.Values;

        /// <summary>
        /// Render order follows DrawOrder, not the order in which the sublists were created.
        /// </summary>
        public IEnumerable<IDrawableSubList> SortedLists => lists.Values.OrderBy(l => l.SubListCategory.DrawOrder);

        public DrawList(IDrawingState drawingState)
        {
            this.drawingState = drawingState;

            var opaqueSublist = new DrawableSubList(DrawableSubListCategories.Opaques);
            var transparentSublist = new DrawableSubList(DrawableSubListCategories.Transparents);
            var twodSublist = new DrawableSubList(DrawableSubListCategories.TwoDimensional);

            lists.Add(DrawableSubListCategories.Opaques, opaqueSublist);
            lists.Add(DrawableSubListCategories.Transparents, transparentSublist);
            lists.Add(DrawableSubListCategories.TwoDimensional, twodSublist);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat)
        {
            return AddDrawable(material, mesh, worldMat, null);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable)
        {
            return AddDrawable(material, mesh, worldMat, pickable, null);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable, TextureUsageSet textures)
        {
            return AddDrawable(material, mesh, worldMat, pickable, textures, false, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable, TextureUsageSet textures, bool useLocalLighting, Guid environmentMapSource, Guid partGuid)
        {
            // A new DrawState for each call, so the culling flip and the material's changes stay
            // with this one drawable.
            var drawState = new DrawState();
            return AddDrawable(material, mesh, worldMat, pickable, textures, useLocalLighting, environmentMapSource, partGuid, drawState);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable,
                                                 TextureUsageSet textures, bool useLocalLighting, Guid environmentMapSource,
                                                 Guid partGuid, DrawState drawState)
        {
            // find sub list target
            var subListCategory = FindSubListCategoryFor(material, textures, drawState);

            return AddDrawable(material, mesh, worldMat, pickable, textures, useLocalLighting, environmentMapSource,
                               partGuid, drawState, subListCategory);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable,
                                                 TextureUsageSet textures, bool useLocalLighting, Guid environmentMapSource,
                                                 Guid partGuid, DrawState drawState, DrawableBakeData bakeData)
        {
            // find sub list target
            var subListCategory = FindSubListCategoryFor(material, textures, drawState);

            return AddDrawable(material, mesh, worldMat, pickable, textures, useLocalLighting, environmentMapSource,
                               partGuid, drawState, subListCategory, bakeData);
        }

        /// <summary>
        /// Add an entry which describes how to draw a mesh with a material at a location
        /// </summary>
        /// <returns>The added entry, or null if an entry was not added</returns>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable,
                                                 TextureUsageSet textures, bool useLocalLighting, Guid environmentMapSource,
                                                 Guid partGuid, DrawState drawState, DrawableSubListCategory sublistCategory)
        {
            return AddDrawable(material, mesh, worldMat, pickable, textures, useLocalLighting, environmentMapSource, partGuid, drawState, sublistCategory, null);
        }

        /// <summary>
        /// Always returns null for a null mesh or a world matrix whose determinant is NaN.
        /// </summary>
        public IDrawableSubListEntry AddDrawable(UserMaterial material, IMeshWrapper mesh, Matrix34 worldMat, IPickable pickable,
            TextureUsageSet textures, bool useLocalLighting, Guid environmentMapSource,
            Guid partGuid, DrawState drawState, DrawableSubListCategory sublistCategory, DrawableBakeData bakeData)
        {
            if (mesh == null)
                return null;

            // drop the drawable if world matrix is corrupted (would probably fail
            // in the renderer anyway as NAN values in the matrix make D3D runtime
            // die with null pointer exceptions)
            if (float.IsNaN(worldMat.CalculateDeterminant()))
                return null;

            var d = new Drawable
            {
                MeshWrapper = mesh,
                TextureUsageSet = textures,
                Material = material,
                WorldMatrix = worldMat,
                LocalLightingGuid = environmentMapSource,
                UseLocalLighting = useLocalLighting,
                DrawState = drawState,
                PartNodeGuid = partGuid,
                Pickable = pickable,
                BakeData = bakeData
            };

            // Runs before the category's sublist receives the drawable and before the mirrored
            // copy is made from d, so both use the state as the material changed it.
            if(d.Material != null)
                d.Material.ModifyDrawState(d.DrawState);

            var listEntry = AddDrawable(d, pickable, sublistCategory);

            // With forced symmetry the caller gets the mirrored copy's entry, not the original's.
            // If the copy is rejected, the result is null even though the original was added.
            if (d.MeshWrapper.ForceSymmetry)
            {
                var flipMedia = d.MeshWrapper.ForcedSymmetricPlane.BuildFlipMatrix();

                var d2 = d.Clone() as Drawable;
                // A reflection has a negative determinant, so the copy gets its Backside/Frontside
                // visibility swapped when it is added.
                d2.WorldMatrix = flipMedia * d2.WorldMatrix;
                d2.PartLocalMatrix = flipMedia;
                d2.IsSymmetriedPart = true;

                return AddDrawable(d2, pickable, sublistCategory);
            }
            
            return listEntry;
        }

        public IDrawableSubListEntry AddDrawable(IDrawable drawable, IPickable pickable, DrawableSubListCategory targetSubListCategory)
        {
            // Runs before the drop checks, so an empty sublist for the category can be left behind
            // even when the drawable is rejected.
            var subList = FindOrCreateSubList(targetSubListCategory);
            if (subList == null)
                return null;

            if (drawable.Material == null || drawable.MeshWrapper == null)
                return null;

            // does world matrix have negative determinant?
            // if so, we have to flip the material effect culling mode
            var flip = drawable.WorldMatrix.CalculateDeterminant() < 0f;
            // This flip is applied before the drop checks below, so a rejected drawable keeps the
            // swapped mode and the modify hook sees it. Other visibility modes are left unchanged.
            if(flip)
            {
                if (drawable.DrawState.VisibilityMode == Visibility.CounterClockwise)
                    drawable.DrawState.VisibilityMode = Visibility.Clockwise;
                else if (drawable.DrawState.VisibilityMode == Visibility.Clockwise)
                    drawable.DrawState.VisibilityMode = Visibility.CounterClockwise;
            }


            // drop drawable if it is banned
            if (drawingState.Ignores.Contains(pickable))
                return null;

            // drop drawable if in picking hit testing, and it is not a pickable
            if (drawingState.PickingPass && pickable == null)
                return null;

            // drop drawable when there is a modify drawable callback and it rejects the drawable
            if (drawingState.ModifyDrawablesHook != null && !drawingState.ModifyDrawablesHook(drawable))
                return null;

            // apply a GUID to each drawable when in pick mode, and keep track of them in a lookup table
            if (pickable != null)
            {
                // Only drawables that pass every drop check use up an index. For example, three
                // accepted drawables of one pickable all get index 0, and the next pickable gets
                // 1.
                if (reverseGuidHash != null && reverseGuidHash.ContainsKey(pickable))
                    drawable.PickIndex = reverseGuidHash[pickable];
                else
                {
                    drawable.PickIndex = guidHashIndex++;
                    if (reverseGuidHash != null && buildPickingColorHash)
                        reverseGuidHash.Add(pickable, drawable.PickIndex);
                }
            }

            var r = new DrawableSubListEntry();
            r.Drawables.Add(drawable);
            subList.DrawableList.Add(r);

            return r;
        }

        /// <summary>
        /// Find or Create a sublist
        /// </summary>
        /// <param name="sublistCategory">The entry's sublist category</param>
        /// <returns>A real sublist, not null</returns>
        public IDrawableSubList FindOrCreateSubList(DrawableSubListCategory sublistCategory)
        {
            // try find our sublist within the collection of them
            if (lists.TryGetValue(sublistCategory, out var target))
                return target;

            // we don't have it, make a new one
            var newList = new DrawableSubList(sublistCategory);
            lists.Add(newList.SubListCategory, newList);
            return newList;
        }

        /// <summary>
        /// Checks run in priority order: no depth test or draw-last wins over transparency, and
        /// transparency wins over wireframe. &amp;&amp; binds tighter than ||, so each test stands
        /// on its own.
        /// </summary>
        public static DrawableSubListCategory FindSubListCategoryFor(UserMaterial material, TextureUsageSet textures, DrawState drawState)
        {
            if (drawState.EnableDepthTest == false || drawState.DrawLast)
                return DrawableSubListCategories.NoDepthObjects;

            if (material != null && material.IsTransparent() ||
                drawState.OpacityMultiplier < 1.0f ||
                textures != null && textures.TransparencyMap != null)
            {
                return DrawableSubListCategories.GetTransparencySubListCategory(drawState.TransparencySortingOrder);
            }
            
            if (drawState.ForceWireframe)
            {
                // Wireframe goes through the transparent path with front-first sorting, even for
                // opaque materials.
                return DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.FrontFirst);
            }

            return DrawableSubListCategories.Opaques;
        }

        /// <summary>
        /// Unlike FindSubListCategoryFor, material must not be null here, because IsTransparent is
        /// called on it directly.
        /// </summary>
        public static DrawableSubListCategory FindSubListCategoryForDecal(UserMaterial material, TextureUsageSet textures, DrawState drawState)
        {
            if (drawState.EnableDepthTest == false || drawState.DrawLast)
                return DrawableSubListCategories.NoDepthObjects;

            if (material.IsTransparent() || textures != null && textures.DecalTransparencyMap != null)
            {
                return DrawableSubListCategories.GetTransparentDecalSubListCategory(drawState.TransparencySortingOrder);
            }
            
            if (drawState.ForceWireframe)
            {
                return DrawableSubListCategories.GetTransparentDecalSubListCategory(TransparencySortingOrder.FrontFirst);
            }

            return DrawableSubListCategories.OpaqueDecals;
        }

        public void ClearObjectsIn(DrawableSubListCategory drawableSubListCategory)
        {
            if (lists.TryGetValue(drawableSubListCategory, out var listTarget))
                listTarget.DrawableList.Clear();
        }

        /// <summary>
        /// Null until the first AddComputeExecutor call, so callers must handle a null sequence.
        /// </summary>
        public IEnumerable<IComputeExecutor> ComputeExecutors => computeExecutors;

        private List<IComputeExecutor> computeExecutors;

        public void AddComputeExecutor(IComputeExecutor compute)
        {
            if (computeExecutors == null)
                computeExecutors = new List<IComputeExecutor>();

            computeExecutors.Add(compute);
        }

        public AxisAlignedBoundingBox GenerateOverallBoundingBox()
        {
            return GenerateOverallBoundingBox(true);
        }

        /// <summary>
        /// Generate a bounding box which covers the entire set of drawables in the drawcall.
        /// 
        /// this is useful for fitting camera views to the object as a whole.
        /// </summary>
        public AxisAlignedBoundingBox GenerateOverallBoundingBox(bool includeEnvironment)
        {
            var d = new AxisAlignedBoundingBox();
            // If no sublist contributes a box, the result keeps these start values, widened only
            // by the padding below.
            d.SetAccumulationStartValues();

            // add bounding boxes of all objects in all valid sublists
            foreach (var l in lists.Values)
            {
                if (l.SubListCategory.ScreenSpaceDrawing)
                    continue;
                if ((l.SubListCategory == DrawableSubListCategories.Background3D ||
                     l.SubListCategory == DrawableSubListCategories.GroundGrid) && !includeEnvironment)
                    continue;

                foreach (var e in l.DrawableList)
                {
                    if (e.GetOverallBoundingBox(out var boundbox))
                        d.Union(boundbox.GetBoundingBox());
                }
            }

            // make our max different from our min and avoid divides by zero
            d.min -= new Float3(0.01f, 0.01f, 0.01f);
            // Each side grows by 0.01. For example, a box from (0,0,0) to (1,1,1) becomes
            // (-0.01,-0.01,-0.01) to (1.01,1.01,1.01), so even a single point gives a non-zero
            // extent.
            d.max += new Float3(0.01f, 0.01f, 0.01f);

            return d;
        }

        public BoundingSphere GenerateOverallBoundingSphere()
        {
            return GenerateOverallBoundingSphere(true);
        }

        /// <summary>
        /// Generate a bounding sphere which covers the entire set of drawables in the drawcall.
        /// 
        /// this is useful for fitting camera views to the object as a whole.
        /// </summary>
        public BoundingSphere GenerateOverallBoundingSphere(bool includeEnvironment)
        {
            var d = new BoundingSphere();

            foreach (var l in lists.Values)
            {
                if (l.SubListCategory.ScreenSpaceDrawing)
                    continue;
                // Unlike the box version, GroundGrid still counts here when includeEnvironment is
                // false.
                if (l.SubListCategory == DrawableSubListCategories.Background3D && !includeEnvironment)
                    continue;

                foreach (var e in l.DrawableList)
                {
                    if (e.GetOverallBoundingBox(out var boundbox))
                        d.ExpandToInclude(boundbox.GetBoundingSphere());
                }
            }

            return d;
        }

        public void PrepareGuidHash()
        {
            // The table is built only once. Drawables added after this call are missing from it,
            // and LookupGuidHash then answers from the table alone.
            if (guidHash != null)
                return;

            guidHash = new Dictionary<Color4, IPickable>();

            foreach (var l in lists.Values)
            {
                foreach (var e in l.DrawableList)
                {
                    foreach (var d in e.Drawables)
                    {
                        // Only drawables with a non-negative pick index are listed. When two
                        // drawables share a colour, the first one found is kept.
                        if (d.PickIndex >= 0 && !guidHash.ContainsKey(d.PickColor)) 
                            guidHash.Add(d.PickColor, d.Pickable);
                    }
                }
            }
        }

        public IPickable LookupGuidHash(Color4 c)
        {
            // Alpha is forced to 255, so only RGB decides the match. A stored pick colour must
            // carry alpha 255 to be found.
            c.A = 255;

            if (guidHash != null)
            {
                return guidHash.ContainsKey(c) ?
                    guidHash[c] :
                    null;
            }

            foreach (var l in lists.Values)
                foreach (var e in l.DrawableList)
                {
                    foreach (var d in e.Drawables)
                    {
                        if (d.PickColor == c)
                            return d.Pickable;
                    }
                }

            return null;
        }

        /// <summary>
        /// Copies the drawables of every sublist into the sublist of the same category in another draw list.
        /// The source list (this) is not modified.
        /// </summary>
        /// <param name="drawList"></param>
        public void CopyDrawablesInto(IDrawList drawList)
        {
            foreach (var l in lists.Values)
            {
                // Creates any missing category in the target, so every category here also ends up
                // there.
                var l2 = drawList.FindOrCreateSubList(l.SubListCategory);
                l2.CopyDrawblesFrom(l);
            }
        }


        public void ClearObjects()
        {
            foreach (var l in lists.Values)
                l.DrawableList.Clear();
        }


        /// <summary>
        /// Calculate the total number of primitives within the draw call, over all sublists.
        /// </summary>
        /// <returns>The prim count</returns>
        public int GenerateTotalPrimitiveCount()
        {
            var q = 0;

            foreach (var e in lists.Values)
                foreach (var i in e.DrawableList)
                    foreach (var v in i.Drawables)
                        q += v.MeshWrapper.GetPrimitiveCount();

            return q;
        }

        public void RemoveAllNonPartsFromDrawList()
        {
            foreach (var e in lists.Values)
                e.DrawableList.RemoveAll(drawing => !drawing.HasValidPartGuid());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool _disposed;

        /// <summary>
        /// Nothing is released here. This only marks the instance as disposed, and repeated calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
        }
    }
}
