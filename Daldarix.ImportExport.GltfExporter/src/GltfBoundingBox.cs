/*
 * Axis-aligned bounds grown point by point, with derived sizes and a centre. The box starts
 * inverted, with min at MaxValue and max at MinValue, so the first AddPoint sets both corners.
 * Until then every size is negative, since MinValue minus MaxValue overflows to negative infinity.
 * mCentroid stays at its default until one of the Compute methods runs.
 */
using Daldarix.Exchange.Common.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfBoundingBox
    {
        public GltfBoundingBox()
        {
            mMin = new Float3(float.MaxValue, float.MaxValue, float.MaxValue);
            mMax = new Float3(float.MinValue, float.MinValue, float.MinValue);
        }

        public Float3 mMin;
        public Float3 mMax;
        public Float3 mCentroid;

        public Float3 mSizes 
        { 
            get 
            {
                return mMax - mMin;
            } 
        }

        public float mMinSize
        { 
            get 
            {
                return GltfUtility.Min3(mSizes);
            } 
        }

        /// <summary>
        /// Sizes in ascending order, smallest first.
        /// </summary>
        public float[] mSizesSorted
        { 
            get 
            {
                List<float> sizes = new List<float>();
                sizes.Add(mSizes.X);
                sizes.Add(mSizes.Y);
                sizes.Add(mSizes.Z);
                sizes.Sort();
                return sizes.ToArray();
            }
        }

        /// <summary>
        /// Smallest size that IsSameValue does not treat as zero. Sizes (0, 3, 1) sort to 0, 1, 3
        /// and give 1, while all-zero sizes give the smallest value, 0.
        /// </summary>
        public float mMinSizeNotZero
        {
            get
            {
                List<float> sizes = new List<float>();
                sizes.Add(mSizes.X);
                sizes.Add(mSizes.Y);
                sizes.Add(mSizes.Z);
                sizes.Sort();
                foreach (float siz in sizes)
                {
                    if (!GltfUtility.IsSameValue(siz, 0.0f))
                        return siz;
                }
                return sizes[0];
            }
        }

        public float mMaxSize 
        { 
            get 
            {
                return GltfUtility.Max3(mSizes);
            } 
        }

        public void ComputeCentroid()
        {
            mCentroid = new Float3
                (
                    ((mMax.X + mMin.X) * 0.5f),
                    ((mMax.Y + mMin.Y) * 0.5f),
                    ((mMax.Z + mMin.Z) * 0.5f)
                );
        }

        /// <summary>
        /// Moves the box so its centre is the origin: min (0,0,0) and max (4,2,2) give centroid
        /// (2,1,1), min (-2,-1,-1) and max (2,1,1).
        /// </summary>
        public void ComputeCentroidAndAdjust()
        {
            mCentroid = new Float3
                (
                    ((mMax.X + mMin.X) * 0.5f),
                    ((mMax.Y + mMin.Y) * 0.5f),
                    ((mMax.Z + mMin.Z) * 0.5f)
                );

            mMin -= mCentroid;
            mMax -= mCentroid;
        }

        public void AddPoint(Float3 v)
        {
            if (v.X > mMax.X)
                mMax.X = v.X;
            if (v.Y > mMax.Y)
                mMax.Y = v.Y;
            if (v.Z > mMax.Z)
                mMax.Z = v.Z;
            if (v.X < mMin.X)
                mMin.X = v.X;
            if (v.Y < mMin.Y)
                mMin.Y = v.Y;
            if (v.Z < mMin.Z)
                mMin.Z = v.Z;
        }

        public void Transform(Matrix34 t)
        {
            mMax = Matrix34.Transform(t, mMax);
            mMin = Matrix34.Transform(t, mMin);
        }

        /// <summary>
        /// Compares both corners with IsSameValue; the centroid is not compared.
        /// </summary>
        public bool IsEqualTo( GltfBoundingBox that )
        {
            return GltfUtility.IsSameValue(mMin, that.mMin) && GltfUtility.IsSameValue(mMax, that.mMax);
        }
    }
}
