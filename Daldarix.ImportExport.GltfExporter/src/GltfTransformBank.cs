/*
 * Gives every distinct texture transform (tiling, offset and rotation) a small integer ID. GetID
 * searches the list linearly, comparing each component with GltfUtility.IsSameValue, and appends
 * an unseen transform with the next ID, so IDs run 0, 1, 2 in order of first use. Clear restarts
 * numbering at 0, so IDs handed out before it may name different transforms afterwards.
 */
using Daldarix.Exchange.Common.Types;
using System.Collections.Generic;

namespace Daldarix.ImportExport.GltfExporter
{
    public class GltfTransformBank
    {
        private class Entry
        {
            public int mID;
            public Float2 mTile;
            public Float2 mPosition;
            public float mRotation;
            public Entry()
            {
                mID = -1;
            }
        }
        private List<Entry> mBank;
        public GltfTransformBank()
        {
            mBank = new List<Entry>();
        }

        public void Clear()
        {
            mBank.Clear();
        }
        public int GetID(Float2 tile, Float2 position, float rotation)
        {
            Entry found = null;
            // An exception thrown during the search is swallowed, and the transform is then added
            // as new.
            try
            {
                found = mBank.Find(e => GltfUtility.IsSameValue(tile.X, e.mTile.X) && GltfUtility.IsSameValue(tile.Y, e.mTile.Y) && GltfUtility.IsSameValue(position.X, e.mPosition.X) && GltfUtility.IsSameValue(position.Y, e.mPosition.Y) && GltfUtility.IsSameValue(rotation, e.mRotation));
            }
            catch 
            {
            }
            if (found == null)
            {
                found = new Entry();
                found.mID = mBank.Count;
                mBank.Add(found);
                found.mPosition = position;
                found.mTile = tile;
                found.mRotation = rotation;
            }
            return found.mID;
        }
    }
}
