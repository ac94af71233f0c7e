/*
 * Parameter objects for several procedurally generated textures, plus a set of per-model drawing
 * flags. Each texture class extends ProceduralTextureData and passes a resolution and a flag to
 * the base constructor. Most texture classes add their own fields on top of the base equality and
 * hash: Equals defers to base.Equals, then checks the type and fields, and GetHashCode XORs field
 * hashes onto the base hash. The color-array classes instead return false from Equals and rebuild
 * themselves through their constructors when cloned, while the rest clone shallowly with
 * MemberwiseClone. ModelDrawState stands apart from the texture classes and can merge another
 * state into itself through Incorporate.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Types;
using Daldarix.Common.Graphics.SunSky;

namespace Daldarix.Common.Graphics.Direct3DWrapper
{
    /// <summary>
    /// Texture data made of a list of points, each carrying a direction, a color and a Rho value.
    /// </summary>
    public class ProceduralGaussPointTextureData : ProceduralTextureData
    {
        public class PointData
        {
            public Float3 Dir { get; set; }
            public Color3F Color { get; set; }
            public float Rho { get; set; }
        }

        /// <summary>
        /// The list is get-only, so callers fill it in place; order matters because Equals compares
        /// entry by entry.
        /// </summary>
        public List<PointData> Points { get; } = new List<PointData>();

        public ProceduralGaussPointTextureData()
        {
        }

        public ProceduralGaussPointTextureData(Int2 res) : base(res, false)
        {
        }

        /// <summary>
        /// Equal only when the base data matches and both lists hold the same number of points with
        /// equal Dir, Color and Rho at each index, so the same points in another order compare
        /// unequal; Rho uses exact float comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;
            if (!(obj is ProceduralGaussPointTextureData))
                return false;
            var other = (ProceduralGaussPointTextureData)obj;
            if (other.Points.Count != Points.Count)
                return false;
            for (int i = 0; i < Points.Count; i++)
            {
                var a = Points[i];
                var b = other.Points[i];
                if (!a.Dir.Equals(b.Dir) || !a.Color.Equals(b.Color) || a.Rho != b.Rho)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only the base hash is used, so instances differing just in their points share a hash,
        /// which stays consistent with Equals as long as the base hash does.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Shallow copy: the clone holds the same Points list and PointData objects, so adding,
        /// removing or editing points through either instance shows in both.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    public class ProceduralSunSkyEnvironmentTextureData : ProceduralTextureData
    {
        /// <summary>
        /// Settings starts as a new SkySettings, so it is non-null unless a caller assigns null,
        /// which would make Equals and GetHashCode throw.
        /// </summary>
        public ProceduralSunSkyEnvironmentTextureData(Int2 res) : base(res, false)
        {
            Settings = new SkySettings();
        }

        public SkySettings Settings { get; set; }

        /// <summary>
        /// Equality compares the base data and Settings.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            if (!(obj is ProceduralSunSkyEnvironmentTextureData)) return false;
            return Settings.Equals((obj as ProceduralSunSkyEnvironmentTextureData).Settings);
        }

        /// <summary>
        /// Only Settings.SunDirection is mixed into the hash; nothing else from Settings
        /// contributes to it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Settings.SunDirection.GetHashCode();
        }

        /// <summary>
        /// Shallow copy: the clone references the same SkySettings object, so changing a setting
        /// through one instance changes it for both.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    public class ProceduralNoiseData : ProceduralTextureData
    {
        public ProceduralNoiseData()
        {
        }

        public ProceduralNoiseData(Int2 res) : base(res, false)
        {
        }

        private bool volumed;
        public bool Volumed
        {
            get { return volumed; }
            set { volumed = value; }
        }

        /// <summary>
        /// Volumed is the only field beyond the base data that decides equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;
            if (!(obj is ProceduralNoiseData))
                return false;
            if ((obj as ProceduralNoiseData).volumed != volumed)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ volumed.GetHashCode();
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Per-model draw flags; ExpandableObjectConverter lets property grids expand the object into
    /// its properties. Defaults: shadows cast and received, no wireframe, billboard or forced
    /// culling, visibility All and Normal transparency order.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ModelDrawState : ICloneable
    {
        bool forceWireframe = false;
        bool forceCull = false;
        Daldarix.Common.Interfaces.Draw.Visibility forceVisibilityMode = Daldarix.Common.Interfaces.Draw.Visibility.All;
        bool billboard = false;
        bool receiveShadows = true;
        bool castShadows = true;
        TransparencySortingOrder transparencySortingOrder = TransparencySortingOrder.Normal;

        public bool ForceWireframe
        {
            get { return forceWireframe; }
            set { forceWireframe = value; }
        }

        public bool ForceCull
        {
            get { return forceCull; }
            set { forceCull = value; }
        }

        public Daldarix.Common.Interfaces.Draw.Visibility ForceVisibilityMode
        {
            get { return forceVisibilityMode; }
            set { forceVisibilityMode = value; }
        }

        public bool Billboard
        {
            get { return billboard; }
            set { billboard = value; }
        }

        public bool ReceiveShadows
        {
            get { return receiveShadows;}
            set { receiveShadows = value; }
        }

        public bool CastShadows
        {
            get { return castShadows; }
            set { castShadows = value; }
        }

        public TransparencySortingOrder TransparencySortingOrder
        {
            get { return transparencySortingOrder; }
            set { transparencySortingOrder = value; }
        }

        /// <summary>
        /// All seven fields must match; null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var state = obj as ModelDrawState;
            if (state == null)
                return false;
            if (billboard != state.billboard)
                return false;
            if (castShadows != state.castShadows)
                return false;
            if (forceCull != state.forceCull)
                return false;
            if (forceVisibilityMode != state.forceVisibilityMode)
                return false;
            if (forceWireframe != state.forceWireframe)
                return false;
            if (receiveShadows != state.receiveShadows)
                return false;
            if (transparencySortingOrder != state.transparencySortingOrder)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return 0 ^ billboard.GetHashCode() ^ castShadows.GetHashCode() ^
                forceCull.GetHashCode() ^
                forceVisibilityMode.GetHashCode() ^
                forceWireframe.GetHashCode() ^
                receiveShadows.GetHashCode() ^
                transparencySortingOrder.GetHashCode();
        }

        /// <summary>
        /// Copies each of the seven fields into a fresh instance rather than using MemberwiseClone.
        /// </summary>
        public object Clone()
        {
            return new ModelDrawState
                       {
                           billboard = billboard,
                           castShadows = castShadows,
                           forceCull = forceCull,
                           forceVisibilityMode = forceVisibilityMode,
                           forceWireframe = forceWireframe,
                           receiveShadows = receiveShadows,
                           transparencySortingOrder = transparencySortingOrder,
                       };
        }

        /// <summary>
        /// Merges another state into this one. Shadow flags combine with AND, so either side
        /// turning them off turns them off; billboard and wireframe combine with OR. An incoming
        /// ForceCull sets forceCull and overwrites the visibility mode, so over several calls the
        /// last forcing state's mode wins. Transparency order is adopted only while this one is
        /// still Normal, so the first non-Normal order sticks: Normal then Y gives Y, but X then Y
        /// stays X. A null argument throws NullReferenceException.
        /// </summary>
        public void Incorporate(ModelDrawState modelDrawState)
        {
            castShadows = castShadows && modelDrawState.CastShadows;
            receiveShadows = receiveShadows && modelDrawState.ReceiveShadows;
            billboard = billboard || modelDrawState.billboard;
            if (modelDrawState.ForceCull)
            {
                forceCull = true;
                forceVisibilityMode = modelDrawState.ForceVisibilityMode;
            }
            if (transparencySortingOrder == TransparencySortingOrder.Normal)
            {
                transparencySortingOrder = modelDrawState.transparencySortingOrder;
            }
            forceWireframe = forceWireframe || modelDrawState.ForceWireframe;
        }
    }

    [Serializable]
    public class ProceduralCheckerboardData : ProceduralTextureData
    {
        /// <summary>
        /// Defaults give blocks of size 1 in white and black; the parameterless constructor keeps
        /// them.
        /// </summary>
        private int blocksize = 1;
        private Color4 c1 = Color4.White;
        private Color4 c2 = Color4.Black;

        public ProceduralCheckerboardData()
        {

        }

        public ProceduralCheckerboardData(int blocksize, Int2 res) : base(res, false)
        {
            this.blocksize = blocksize;
        }

        public ProceduralCheckerboardData(int blocksize, Int2 res, Color4 c1, Color4 c2) : base(res, false)
        {
            this.blocksize = blocksize;
            this.c1 = c1;
            this.c2 = c2;
        }

        public int Blocksize
        {
            get { return blocksize; }
            set { blocksize = value; }
        }

        public Color4 C1
        {
            get { return c1; }
            set { c1 = value; }
        }

        public Color4 C2
        {
            get { return c2; }
            set { c2 = value; }
        }

        /// <summary>
        /// Equal when the base data, both colors and the block size all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            if (!(obj is ProceduralCheckerboardData)) return false;
            var cb = obj as ProceduralCheckerboardData;
            if (cb.c2 != c2) return false;
            if (cb.c1 != c1) return false;
            if (cb.blocksize != blocksize) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ c1.GetHashCode() ^ c2.GetHashCode() ^ blocksize.GetHashCode();
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [Serializable]
    public class ProceduralColorArrayData : ProceduralTextureData
    {
        private List<Color3> colorarray;

        public ProceduralColorArrayData()
        {
        }

        /// <summary>
        /// The texture is sized from the list, n colors giving n by 1. The list is copied, so later
        /// edits to the caller's list do not reach this data; a null list throws while the base
        /// arguments are evaluated.
        /// </summary>
        public ProceduralColorArrayData(List<Color3> colorarray) : base(new Int2(colorarray.Count, 1), false)
        {
            this.colorarray = new List<Color3>(colorarray);
        }

        /// <summary>
        /// The getter hands out the internal list, so edits through it change this data without
        /// resizing the texture; the setter stores a copy and also leaves the resolution as it was.
        /// </summary>
        public List<Color3> ColorArray
        {
            get { return colorarray; }
            set { colorarray = new List<Color3>(value); }
        }

        /// <summary>
        /// Returns false for every argument, including this same instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return false;
        }

        /// <summary>
        /// The hash is the color count; it throws if the list was never set, as after the
        /// parameterless constructor.
        /// </summary>
        public override int GetHashCode()
        {
            return colorarray.Count;
        }

        /// <summary>
        /// Builds a new instance from a copy of the list, so the clone's colors are independent and
        /// its resolution is recomputed as count by 1.
        /// </summary>
        public override object Clone()
        {
            return new ProceduralColorArrayData(colorarray);
        }
    }

    [Serializable]
    public class ProceduralColorFloatArrayData : ProceduralTextureData
    {
        private List<Color4F> colorarray;

        public ProceduralColorFloatArrayData()
        {
        }

        /// <summary>
        /// Both constructors copy their input and size the texture as count by 1, one taking a list
        /// and one an array.
        /// </summary>
        public ProceduralColorFloatArrayData(List<Color4F> colorarray) : base(new Int2(colorarray.Count, 1), false)
        {
            this.colorarray = new List<Color4F>(colorarray);
        }

        public ProceduralColorFloatArrayData(Color4F[] colorarray) : base(new Int2(colorarray.Length, 1), false)
        {
            this.colorarray = new List<Color4F>(colorarray);
        }

        public List<Color4F> ColorArray
        {
            get { return colorarray; }
            set { colorarray = new List<Color4F>(value); }
        }

        /// <summary>
        /// Returns false for every argument, including this same instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return colorarray.Count;
        }

        public override object Clone()
        {
            return new ProceduralColorFloatArrayData(colorarray);
        }
    }

    [Serializable]
    public class ProceduralFlatColorData : ProceduralTextureData
    {
        public ProceduralFlatColorData()
        {
        }

        /// <summary>
        /// Unlike the other texture classes here, passes true to the base constructor; Cubed stays
        /// false.
        /// </summary>
        public ProceduralFlatColorData(Color4 c, Int2 res) : base(res, true)
        {
            this.color = c;
        }

        /// <summary>
        /// Also sets Cubed; Volumed can only be changed through its property.
        /// </summary>
        public ProceduralFlatColorData(Color4 c, Int2 res, bool cubed) : base(res, true)
        {
            color = c;
            this.cubed = cubed;
        }

        private bool cubed = false;
        private bool volumed = false;
        private Color4 color = Color4.White;

        public Color4 Color
        {
            get { return color; }
            set { color = value; }
        }

        public bool Cubed
        {
            get { return cubed; }
            set { cubed = value; }
        }

        public bool Volumed
        {
            get { return volumed; }
            set { volumed = value; }
        }

        /// <summary>
        /// Equal when the base data, color, Cubed and Volumed all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            if (!(obj is ProceduralFlatColorData)) return false;
            var cb = obj as ProceduralFlatColorData;
            if (cb.color != color) return false;
            if (cb.cubed != cubed) return false;
            if (cb.volumed != volumed) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ this.cubed.GetHashCode() ^ this.color.GetHashCode() ^ this.volumed.GetHashCode();
        }

        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
