/*
 * Shares bitmaps between texture uses, keyed by texture GUID. Each entry gets a dense id in
 * first-seen order and a reference count: -1 means never loaded, 0 means released, and above 0
 * counts live GltfBitmapBankEntry handles. GetBitmap loads the image on first use and fingerprints
 * it, so identical images found under different GUIDs share one output file name. Each handle's
 * finalizer lowers the count and drops the bitmap at 0, and the next GetBitmap reloads it from
 * that file name. Clear deletes the files the entries point to and empties the bank.
 */
using Daldarix.Exchange.Scene.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Daldarix.ImportExport.GltfExporter
{
    class GltfBitmapBankEntryI
    {
        public int mID;
        public string mBinFilename;
        public string mOriginalFilename;
        public Guid mGuid;
        public Bitmap mBitmap;
        public int mUseCount;

        public GltfBitmapBankEntryI()
        {
            mID = -1;
            mBitmap = null;
            mUseCount = -1;
        }
    }

    public class GltfBitmapBankEntry
    {
        GltfBitmapBankEntryI mActual;
        public int mID { get { return mActual.mID; } }
        public Bitmap mBitmap { get { return mActual.mBitmap; } }

        internal GltfBitmapBankEntry( GltfBitmapBankEntryI entry )
        {
            mActual = entry;
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the handle, not at a set point, so the count
        /// drops only then.
        /// </summary>
        ~GltfBitmapBankEntry()
        {
            mActual.mUseCount--;
            if (mActual.mUseCount == 0)
            {
                mActual.mBitmap = null;
            }
        }
    }

    public class GltfBitmapBank
    {
        private Dictionary<Guid, GltfBitmapBankEntryI> mBank;
        private GltfScene mScene;
        private List<GltfTextureFingerprint> mFingerprints = new List<GltfTextureFingerprint>();

        public GltfBitmapBank(GltfScene scene)
        {
            mBank = new Dictionary<Guid, GltfBitmapBankEntryI>();
            mScene = scene;
        }

        public void Clear()
        {
            foreach (KeyValuePair<Guid, GltfBitmapBankEntryI> entry in mBank)
            {
                try { GltfUtility.DeleteFile(entry.Value.mBinFilename); } catch (SystemException) { }

                try
                {
                    // Original files are deleted only when their folder path contains the
                    // destination folder as a substring. A null name makes GetDirectoryName return
                    // null, and the resulting exception is swallowed like file errors.
                    if (Path.GetDirectoryName(entry.Value.mOriginalFilename).Contains(mScene.mDestFolder))
                        GltfUtility.DeleteFile( entry.Value.mOriginalFilename );
                }
                catch (SystemException) { }
            }
            mBank.Clear();
            mFingerprints.Clear();
        }

        /// <summary>
        /// Registers a GUID without loading anything, so its count stays -1 and a later GetBitmap
        /// loads it; a known GUID keeps its first path and id.
        /// </summary>
        public int GetBitmapID(Guid id, string path)
        {
            GltfBitmapBankEntryI entry = null;
            if (mBank.ContainsKey(id))
            {
                entry = mBank[id];
            }
            else
            {
                entry = new GltfBitmapBankEntryI();
                entry.mOriginalFilename = path;
                entry.mGuid = id;
                entry.mID = mBank.Count;
                mBank[id] = entry;
            }
            return entry.mID;
        }

        public GltfBitmapBankEntry GetBitmap(TextureData data, bool asNormal = false, bool asAO = false)
        {
            if (data == null)
                return null;

            string filename = GltfUtility.GetTexturePath( data );

            GltfBitmapBankEntryI entry = null;
            if (mBank.ContainsKey(data.guid))
            {
                entry = mBank[data.guid];
            }
            else
            {
                entry = new GltfBitmapBankEntryI();
                entry.mOriginalFilename = filename;
                entry.mID = mBank.Count;
                entry.mGuid = data.guid;
                mBank[data.guid] = entry;
            }

            // If loading returns null the count stays -1 and the handle carries a null bitmap, so
            // the next call tries the load again.
            if (entry.mUseCount < 0)
            {
                Bitmap img = GltfTextureOps.LoadBitmap(filename, asNormal, asAO);
                if (img != null)
                {
                    int index = -1;
                    GltfTextureFingerprint finger = new GltfTextureFingerprint(img);
                    // Linear search: the first stored fingerprint that matches wins, and only
                    // unmatched images get a new asset file name.
                    for (int i = 0; i < mFingerprints.Count; i++)
                    {
                        if (finger.Compare(mFingerprints[i]))
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index >= 0)
                    {
                        entry.mBinFilename = mFingerprints[index].mFilename;
                    }
                    else
                    {
                        string texturefilename = mScene.GetTextureAssetFilename();

                        entry.mBinFilename = texturefilename;
                        finger.mFilename = entry.mBinFilename;
                        mFingerprints.Add(finger);
                    }

                    entry.mBitmap = img;
                    entry.mUseCount = 1;
                }
            }
            else if (entry.mUseCount == 0)
            {
                // A released entry is reloaded from its asset file name rather than the original
                // path.
                entry.mBitmap = Image.FromFile(entry.mBinFilename) as Bitmap;
                entry.mUseCount = 1;
            }
            else
            {
                entry.mUseCount++;
            }

            return new GltfBitmapBankEntry(entry);
        }
    }
}
