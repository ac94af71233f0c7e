/*
 * Collects the glTF 2.0 elements of one exported scene in integer-keyed dictionaries and
 * serialises them as JSON text into either a .gltf file or a .glb container. These elements are
 * buffers, views, accessors, meshes, nodes, materials, textures, samplers, cameras, lights and
 * animations. The material and texture helpers give each new element an ID equal to its
 * dictionary's current count, so IDs double as positions in the JSON arrays. Render gathers
 * extension names, builds the GLB binary buffer when needed, and calls WriteAll under the
 * invariant culture; WriteAll then calls the per-element writers in a fixed section order. Side
 * files are first created in a per-instance temporary folder, where FinalizeIntermediates moves
 * them to the destination and DeleteIntermediates removes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.ImportExport.GltfExporter
{

    /// <summary>
    /// Holds the state of exactly one export: the constructor fixes the destination and creates the
    /// temporary folder, so each output file needs its own instance.
    /// </summary>
    public class GltfScene
    {


        /// <summary>
        /// The three destination properties expose the parts split from the constructor's filename.
        /// The folder part always ends with a directory separator, so callers append a file name by
        /// plain concatenation, as FinalizeIntermediates does.
        /// </summary>
        public string mDestFolder
        {
            get
            {
                return mDestFolderI;
            }
        }

        public string mDestFilename
        {
            get
            {
                return mDestFilenameI;
            }
        }

        public string mDestExtension
        {
            get
            {
                return mDestExtensionI;
            }
        }


        /// <summary>
        /// True while the list holds exactly one configuration, which is the state right after
        /// construction; after Clear the count is zero, so this reads false.
        /// </summary>
        public bool mIsDefaultConfiguration { get { return mConfigurations.Count == 1; } }


        /// <summary>
        /// Full paths of side files created in the temporary folder; FinalizeIntermediates moves
        /// each of them to the destination, while DeleteIntermediates deletes them and empties the
        /// list.
        /// </summary>
        private List<string> mIntermediates = new List<string>();

        // storage for all gltf elements with an index into it
        public Dictionary<int, GltfBuffer> mBuffers;
        public Dictionary<int, GltfBufferView> mBufferViews;
        public Dictionary<int, GltfAccessor> mAccessors;
        public Dictionary<int, GltfSampler> mSamplers;
        public Dictionary<int, GltfMesh> mMeshes;
        public Dictionary<int, GltfCamera> mCameras;
        public Dictionary<int, GltfNode> mNodes;
        public Dictionary<int, GltfMaterial> mMaterials;
        public Dictionary<int, GltfTexture> mTextures;
        public Dictionary<int, GltfTextureSource> mTexturesSources;
        public Dictionary<int, GltfLight> mLights;
        public Dictionary<int, GltfAnimation> mAnimations;

        // a set of names of all extensions used
        public HashSet<string> mUsedExtensions;
        // a set of names of all extensions required to view the gltf
        public HashSet<string> mRequiredExtensions;
        // list of roots which match to different configurations in multi-state cad
        public List<GltfConfiguration> mConfigurations;
        /// <summary>
        /// The configuration that roots are added to during the build; the constructor creates it
        /// as the first entry of mConfigurations, and Clear sets it to null.
        /// </summary>
        public GltfConfiguration mCurrentConfig;

        public GltfBoundingBox mSceneBoundingBox = new GltfBoundingBox();

        // cache of material csi to gltf id conversion
        public Dictionary<int, GltfMaterial> mMaterialStore;

        /// <summary>
        /// Maps a texture file path to the GltfTexture made for it, so the same image file can be
        /// found again instead of being added twice; only AddTextureToStore writes to it.
        /// </summary>
        private Dictionary<String, GltfTexture> mTextureStore;

        // cache the commonly used default material
        private int mDefaultMaterialID;
        /// <summary>
        /// Like mDefaultMaterialID, a value of -1 means not created yet; the matching getter sets
        /// it on its first call and returns the cached ID on every later one.
        /// </summary>
        private int mClearCoatMaterialID;
        private int mFlakesTextureID;

        /// <summary>
        /// The bitmap, texture and mesh banks receive this scene in their constructors, while the
        /// transform bank is created without it.
        /// </summary>
        public GltfBitmapBank mBitmapBank;
        public GltfTransformBank mTransformBank;
        public GltfTextureBank mTextureBank;
        public GltfMeshBank mMeshBank;

        // final destination folder
        private string mDestFolderI;
        // final destination file name
        private string mDestFilenameI;
        // final destination file extension
        private string mDestExtensionI;
        // folder to store intermediate files
        private string mTempDestFolderI;
        /// <summary>
        /// Stored as passed to the constructor and not read anywhere inside this class.
        /// </summary>
        public ISceneProvider mSceneProvider;
        /// <summary>
        /// This class only creates the map empty; it links source scene nodes to the glTF nodes
        /// made for them.
        /// </summary>
        public Dictionary<SceneNode, GltfNode> mSceneNode2GltfNode;
        /// <summary>
        /// Set once from the destination extension. It decides whether asset files are recorded as
        /// intermediates and whether Render writes a GLB container or a .gltf text file.
        /// </summary>
        bool mWritingGLB;

        public DracoData mDracoData;

        /// <summary>
        /// Every dictionary starts empty and the three cached IDs start at -1. For example, the
        /// filename "/out/Car.GLB" gives the folder "/out/", the name "Car" and the extension
        /// ".glb"; lowercasing makes mWritingGLB true even for an upper-case extension. The
        /// temporary folder name contains a new GUID, so two exports running at once use different
        /// folders.
        /// </summary>
        public GltfScene(string filename, ISceneProvider sceneProvider)
        {
            mSceneProvider = sceneProvider;

            mBuffers = new Dictionary<int, GltfBuffer>();
            mBufferViews = new Dictionary<int, GltfBufferView>();
            mAccessors = new Dictionary<int, GltfAccessor>();
            mSamplers = new Dictionary<int, GltfSampler>();
            mMeshes = new Dictionary<int, GltfMesh>();
            mCameras = new Dictionary<int, GltfCamera>();
            mNodes = new Dictionary<int, GltfNode>();
            mMaterials = new Dictionary<int, GltfMaterial>();
            mTextures = new Dictionary<int, GltfTexture>();
            mTexturesSources = new Dictionary<int, GltfTextureSource>();
            mLights = new Dictionary<int, GltfLight>();
            mAnimations = new Dictionary<int, GltfAnimation>();

            mConfigurations = new List<GltfConfiguration>();
            mCurrentConfig = new GltfConfiguration();
            // The first configuration is created up front, so code that adds roots finds a current
            // configuration without having to create one.
            mConfigurations.Add(mCurrentConfig);

            mUsedExtensions = new HashSet<string>();
            mRequiredExtensions = new HashSet<string>();

            mMaterialStore = new Dictionary<int, GltfMaterial>();
            mTextureStore = new Dictionary<string, GltfTexture>();

            mDefaultMaterialID = -1;
            mClearCoatMaterialID = -1;
            mFlakesTextureID = -1;

            mBitmapBank = new GltfBitmapBank(this);
            mTransformBank = new GltfTransformBank();
            mTextureBank = new GltfTextureBank(this);
            mMeshBank = new GltfMeshBank(this);

            // Path.GetDirectoryName returns the folder without a trailing separator, so one is
            // appended here; every later path join in this class is plain string concatenation.
            mDestFolderI = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar;
            mDestFilenameI = Path.GetFileNameWithoutExtension(filename);
            mDestExtensionI = Path.GetExtension(filename).ToLower();
            mWritingGLB = mDestExtension.CompareTo(".glb") == 0;

            // create the temporary folder for intermediates
            mTempDestFolderI = Path.GetTempPath() + Guid.NewGuid().ToString() + Path.DirectorySeparatorChar;
            // The folder exists from construction on, and DeleteIntermediates is the only code in
            // this class that removes it.
            Directory.CreateDirectory(mTempDestFolderI);

            mSceneNode2GltfNode = new Dictionary<SceneNode, GltfNode>();
        }

        /// <summary>
        /// Empties every element dictionary, the extension-used set, the configurations, both
        /// caches and all four banks, then deletes the intermediates. mRequiredExtensions, the
        /// cached default, clear-coat and flakes IDs, and the destination fields are left
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            mBuffers.Clear();
            mBufferViews.Clear();
            mAccessors.Clear();
            mSamplers.Clear();
            mMeshes.Clear();
            mCameras.Clear();
            mNodes.Clear();
            mMaterials.Clear();
            mTextures.Clear();
            mTexturesSources.Clear();
            mLights.Clear();
            mAnimations.Clear();
            mUsedExtensions.Clear();
            // After this, mConfigurations is empty and mCurrentConfig is null, so a configuration
            // must be created and added before roots can be attached again.
            mConfigurations.Clear();
            mCurrentConfig = null;

            mMaterialStore.Clear();
            mTextureStore.Clear();

            mBitmapBank.Clear();
            mTransformBank.Clear();
            mTextureBank.Clear();
            mMeshBank.Clear();

            DeleteIntermediates();
        }

        // if the gltf was successfully rendered, then move the intermediate files under the final filename
        public void FinalizeIntermediates()
        {
            // Each file keeps its name and moves into mDestFolder; for example "<temp>/Car.bin"
            // becomes "/out/Car.bin". Any exception from File.Move is swallowed, so a file that
            // cannot be moved stays behind. The list is not cleared, so a later
            // DeleteIntermediates call tries the old paths and swallows those errors too.
            foreach (var file in mIntermediates)
            {
                string newfile = this.mDestFolder + Path.GetFileName(file);
                try
                {
                    File.Move(file, newfile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Errors are ignored one file at a time, so one failed delete does not stop the rest, and
        /// the list is emptied afterwards. Directory.Delete without the recursive flag only removes
        /// an empty folder; otherwise its exception is swallowed and the folder stays.
        /// </summary>
        public void DeleteIntermediates()
        {
            foreach (var file in mIntermediates)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
            mIntermediates.Clear();
            try
            {
                Directory.Delete(mTempDestFolderI);
            }
            catch { }

        }

        /// <summary>
        /// Returns null instead of throwing for an unknown ID, including -1, so callers can pass
        /// the result of a failed lookup straight in.
        /// </summary>
        public GltfMaterial GetMaterial(int id)
        {
            if (mMaterials.ContainsKey(id))
            {
                return mMaterials[id];
            }
            return null;
        }

        /// <summary>
        /// Creates the shared fallback material on the first call and returns the cached ID
        /// afterwards. Its ID is the current material count, the same scheme every material uses:
        /// with materials 0 to 4 present, it becomes 5. Its base colour has equal red, green and
        /// blue and an alpha of 1.
        /// </summary>
        public int GetDefaultMaterial()
        {
            if (mDefaultMaterialID >= 0)
            {
                return mDefaultMaterialID;
            }

            mDefaultMaterialID = mMaterials.Count;

            GltfMaterial newMat = new GltfMaterial();
            newMat.mBaseColor = new Float4(0.498039f, 0.498039f, 0.498039f, 1);
            newMat.mName = "Default Material";
            newMat.mID = mDefaultMaterialID;
            mMaterials.Add(newMat.mID, newMat);
            return mDefaultMaterialID;
        }

        /// <summary>
        /// Builds a material for a decal without changing the materials that other geometry uses.
        /// With source materials, the first entry is looked up without creating it. If that
        /// material already exists it is cloned, so the decal's texture and alpha changes land on
        /// the copy; otherwise it is converted fresh and edited directly. Without source materials,
        /// the default material is cloned. The mask type then decides how the decal and
        /// transparency textures become the base colour texture. Returns the new material's ID.
        /// </summary>
        public int CreateDecalMaterial(DecalData data)
        {
            int id = -1;
            if (data.Materials != null && data.Materials.Data.Count > 0)
            {
                var mtl = data.Materials.Data[0];
                id = GetMaterial(mtl, mDestFolder, create:false);
                if (id != -1)
                {
                    id = CloneMaterial(id);
                }
                else
                {
                    id = GetMaterial(mtl,mDestFolder);
                }
            }
            else
            {
                id = CloneMaterial(GetDefaultMaterial());
            }
            var m = GetMaterial(id);

            // Colour mask: the decal texture and the transparency texture are combined into one
            // base colour texture and the material is set to blend. Without a transparency
            // texture, this branch leaves the material unchanged.
            if (data.MaskType == DecalData.DecalMaskType.Color)
            {
                if (data.TransparencyTexture != null)
                {
                    // m.mBaseColor is passed by ref, so the converter can replace the base colour
                    // as well as return the texture ID; its current RGB is also passed in as an
                    // input.
                    m.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(
                            m, data.DecalTexture, data.TransparencyTexture, m.mBaseColor.XYZ,
                            1f, this, ref m.mBaseColor, data.InvertTransparencyTexture);

                    m.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }
            }
            // use texture to mask alpha
            else if (data.MaskType == DecalData.DecalMaskType.Transparency)
            {
                // Transparency mask: the decal texture alone becomes the base colour texture, with
                // blending on. When modulation is off, the base colour factor is set to white;
                // since glTF multiplies the factor by the texture, the texture's colours are then
                // shown unscaled.
                if (data.DecalTexture != null)
                {
                    m.mBaseColorTextureID = ConvertMaterialTextureStandalone.Convert(m, data.DecalTexture, false, this, "c");
                    if (!data.DecalTexture.EnableModulation)
                    {
                        m.mBaseColor = new Float4(1f, 1f, 1f, 1f);
                    }

                    m.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }
            }
            // no special masking
            else
            {
                // Without masking, the decal texture goes through the same converter with no
                // transparency texture and no inversion, and the alpha mode stays as it was copied
                // or converted.
                m.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(m, data.DecalTexture, null, m.mBaseColor.XYZ,
                            1f, this, ref m.mBaseColor, false);
            }
            return id;
        }

        /// <summary>
        /// Uses the same caching as GetDefaultMaterial: the material is created once with an ID
        /// equal to the material count and then reused. It has black base colour with alpha 0.5 and
        /// blend mode, so it is drawn as a half-transparent layer over what lies behind.
        /// </summary>
        public int GetClearCoatMaterial()
        {
            if (mClearCoatMaterialID >= 0)
            {
                return mClearCoatMaterialID;
            }

            mClearCoatMaterialID = mMaterials.Count;

            GltfMaterial newMat = new GltfMaterial();
            newMat.mBaseColor = new Float4(0, 0, 0, 0.5f);
            newMat.mRoughnessFactor = 0.001451856f;
            newMat.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
            newMat.mName = "ClearCoat Material";
            newMat.mID = mClearCoatMaterialID;
            mMaterials.Add(newMat.mID, newMat);
            return mClearCoatMaterialID;
        }

        /// <summary>
        /// Generated once by ConvertMaterialTextureMetallicFlakes and cached; destFolder is not
        /// used. The cache is set straight from the generator's result, so a negative result leaves
        /// the cache empty and the next call generates again.
        /// </summary>
        public int GetFlakesTexture(string destFolder)
        {
            if (mFlakesTextureID >= 0)
            {
                return mFlakesTextureID;
            }

            mFlakesTextureID = ConvertMaterialTextureMetallicFlakes.GenerateFlakesTexture(this);
            return mFlakesTextureID;
        }

         /// <summary>
         /// Finds or creates the glTF material for a source material, keyed by
         /// materialData.GetHashCode(); two MaterialData values with equal hash codes therefore
         /// share one material, and materialData must not be null. With create false, a miss
         /// returns -1 and changes nothing. A new material gets ID = mMaterials.Count and is
         /// registered in both dictionaries before DoConversion runs, so any lookup of the same
         /// data during the conversion returns it rather than creating a second one. destFolder is
         /// not used.
         /// </summary>
         public int GetMaterial(MaterialData materialData, string destFolder, bool create=true)
        {
            int id = 0;

            GltfMaterial newMat = null;
            int mtlID = materialData.GetHashCode();

            if (mMaterialStore.ContainsKey(mtlID))
            {
                newMat = mMaterialStore[mtlID];
            }

            if (newMat == null)
            {
                if (create)
                {
                    newMat = new GltfMaterial();
                    newMat.mName = materialData.Name;
                    newMat.mID = mMaterials.Count;
                    newMat.mSource = materialData;

                    mMaterials.Add(newMat.mID, newMat);
                    mMaterialStore[materialData.GetHashCode()] = newMat;

                    newMat.DoConversion(this);
                    id = newMat.mID;
                }
                else
                {
                    id = -1;
                }
            }
            else
            {
                id = newMat.mID;
            }
            return id;
        }

        /// <summary>
        /// Copies each listed field of an existing material into a new one appended with ID =
        /// mMaterials.Count and returns that ID, or -1 if the ID is unknown. The clone is not added
        /// to mMaterialStore, so GetMaterial(MaterialData) keeps returning the original. Texture
        /// IDs are copied, so both materials point at the same textures.
        /// </summary>
        private int CloneMaterial(int id)
        {
            GltfMaterial src = GetMaterial(id);
            if (src != null)
            {
                GltfMaterial newMat = new GltfMaterial();

                newMat.mSource = src.mSource;
                newMat.mName = src.mName;
                newMat.mNormalTextureID = src.mNormalTextureID;
                newMat.mEmissionTextureID = src.mEmissionTextureID;
                newMat.mAOTextureID = src.mAOTextureID;
                newMat.mEmission = src.mEmission;
                newMat.mAlphaMode = src.mAlphaMode;
                newMat.mAlphaCutoff = src.mAlphaCutoff;
                newMat.mDoubleSided = src.mDoubleSided;
                newMat.mNormalMapScale = src.mNormalMapScale;
                newMat.mBaseColorTextureID = src.mBaseColorTextureID;
                newMat.mMetallicRoughnessTextureID = src.mMetallicRoughnessTextureID;
                newMat.mBaseColor = src.mBaseColor;
                newMat.mMetallicFactor = src.mMetallicFactor;
                newMat.mRoughnessFactor = src.mRoughnessFactor;
                newMat.mClearcoatMaterial = src.mClearcoatMaterial;

                // The clone gets its own extension list and its own texture-extension dictionary,
                // so adding or removing entries on one material leaves the other's collections as
                // they were; the entries are added as they are.
                newMat.mExtensions = new List<GltfExtension>();
                src.mExtensions.ForEach(item => newMat.mExtensions.Add(item));

                newMat.mTextureExtensions = new Dictionary<int, GltfExtension>();
                foreach (var kv in src.mTextureExtensions)
                {
                    newMat.mTextureExtensions.Add(kv.Key, kv.Value);
                }

                newMat.mID = mMaterials.Count;
                mMaterials.Add(newMat.mID, newMat);
                id = newMat.mID;
            }
            else
            {
                id = -1;
            }
            return id;
        }


        /// <summary>
        /// Returns null when the path was never stored. Keys match as exact strings with the
        /// default comparer, so "a.png" and "A.png" are different entries.
        /// </summary>
        public GltfTexture GetTextureFromStore(String path)
        {
            GltfTexture tex = null;

            if(mTextureStore.ContainsKey(path))
            {
                tex = mTextureStore[path];
            }

            return tex;
        }

        /// <summary>
        /// Overwrites any earlier entry for the same path; the texture it replaces stays in
        /// mTextures and is still written out.
        /// </summary>
        public void AddTextureToStore(GltfTexture tex, String path)
        {
            mTextureStore[path] = tex;
        }


        /// <summary>
        /// Appends one texture, one image source and one sampler, each with an ID equal to its
        /// dictionary's count, and links the texture to both. Samplers are not shared: every call
        /// adds a new one. Point filters become NEAREST, while any other filter, or no TextureData,
        /// keeps the sampler's defaults. The texture is then stored under the path, so a later
        /// GetTextureFromStore(path) returns it.
        /// </summary>
        public GltfTexture AddTextureToScene(string path, TextureData data = null)
        {
            GltfTexture tex = new GltfTexture();

            tex.mID = mTextures.Count;
            mTextures[tex.mID] = tex;

            var src = new GltfTextureSource();
            src.mID = mTexturesSources.Count;
            mTexturesSources[src.mID] = src;
            src.mSourceURI = path;
            // The JSON uri holds only the file name, while mSourceURI keeps the full path; for
            // example, "/tmp/x/wood.png" is written as "wood.png".
            src.mURI = System.IO.Path.GetFileName(path);

            tex.mSourceId = src.mID;

            var samp = new GltfSampler();
            samp.mID = mSamplers.Count;
            mSamplers[samp.mID] = samp;

            if (data != null)
            {
                if (data.MagFilter == TextureData.FilterType.Point)
                {
                    samp.mMagFilter = GltfSampler.EMagFilter.NEAREST;
                }
                if (data.MinFilter == TextureData.FilterType.Point)
                {
                    samp.mMinFilter = GltfSampler.EMinFilter.NEAREST;
                }
            }

            tex.mSamplerId = samp.mID;

            AddTextureToStore(tex, path);

            return tex;
        }

        /// <summary>
        /// Texture asset path in the temporary folder, built from the destination name plus
        /// "_Texture.png" and passed through GltfUtility.GetAssetFileName. It is recorded as an
        /// intermediate only for .gltf output, so for GLB output the intermediate methods neither
        /// move nor delete it.
        /// </summary>
        public string GetTextureAssetFilename()
        {
            string fn = GltfUtility.GetAssetFileName(mTempDestFolderI + this.mDestFilename + "_Texture.png");
            if(!mWritingGLB)
            {
                mIntermediates.Add(fn);
            }
            return fn;
        }

        /// <summary>
        /// Same scheme for mesh data with a ".bin" suffix, including the rule that it is recorded
        /// only for .gltf output.
        /// </summary>
        public string GetMeshAssetFilename()
        {
            string fn = GltfUtility.GetAssetFileName(mTempDestFolderI + this.mDestFilename + ".bin");
            if (!mWritingGLB)
            {
                mIntermediates.Add(fn);
            }
            return fn;
        }

        /// <summary>
        /// Same scheme for animation data with an "_Animation.bin" suffix, recorded only for .gltf
        /// output.
        /// </summary>
        public string GetAnimationAssetFilename()
        {
            string fn = GltfUtility.GetAssetFileName(mTempDestFolderI + this.mDestFilename + "_Animation.bin");
            if (!mWritingGLB)
            {
                mIntermediates.Add(fn);
            }
            return fn;
        }

        /// <summary>
        /// Path of the JSON text file; unlike the asset paths, it is not passed through
        /// GetAssetFileName, and it is recorded only for .gltf output.
        /// </summary>
        public string GetGltfAssetFilename()
        {
            string fn = mTempDestFolderI + this.mDestFilename + ".gltf";
            if (!mWritingGLB)
            {
                mIntermediates.Add(fn);
            }
            return fn;            
        }

        /// <summary>
        /// The GLB path is recorded for every call, because it is the file Render writes for GLB
        /// output, and FinalizeIntermediates then moves it to the destination.
        /// </summary>
        public string GetGLBAssetFilename()
        {
            string fn = mTempDestFolderI + this.mDestFilename + ".glb";
            mIntermediates.Add(fn);
            return fn;
        }

        /// <summary>
        /// Replaces double quote, single quote, backslash, tab, newline and carriage return with
        /// '_' before a name is written between double quotes; for example, Bolt "M6" becomes Bolt
        /// _M6_. All other characters pass through, and name must not be null.
        /// </summary>
        private static string GetSafeNodeName(string name)
        {
            String safe = name;
            String unsafeChars = "\"'\\\t\n\r";
            for (int i = 0; i < unsafeChars.Length; ++i)
            {
                var unsafeChar = unsafeChars[i];
                safe = safe.Replace(unsafeChar, '_');
            }
            return safe;
        }

        /// <summary>
        /// Scene roots are written as bare node IDs, which index into the "nodes" array that
        /// WriteAll writes.
        /// </summary>
        private void WriteNodeId(StringBuilder gltf, GltfNode node)
        {
            gltf.Append(node.mID);
        }


        /// <summary>
        /// Each optional property after the first gets a leading comma through seperator, which
        /// becomes "," once anything has been written. "name" is always written last with no comma
        /// after it, so the object never ends in a trailing comma. Only one of mesh, camera or
        /// light is written, in that order of priority, so a node with both a mesh and a camera
        /// keeps only the mesh in the output.
        /// </summary>
        private void WriteNode(StringBuilder gltf, GltfNode node)
        {
            gltf.Append("\t\t{\n");

            var children = node.mChildren.ToArray();
            string seperator = "";
            int cc = node.mChildren.Count;
            if (cc > 0)
            {
                gltf.Append("\t\t\t\"children\": [\n");
                gltf.Append("\t\t\t\t");
                for (int i = 0; i < cc; i++)
                {
                    gltf.Append(children[i].mID);
                    if (i < cc - 1)
                        gltf.Append(", ");
                    else
                        gltf.Append("\n");
                }
                gltf.Append("\t\t\t]\n");
                seperator = ",";
            }

            // The identity matrix is left out because glTF treats a missing matrix as identity.
            // The Matrix44 components are written in the order A, B, C, D, each from X to W.
            if (!Matrix34.IsIdentity(node.mTM))
            {
                Matrix44 m = node.mTM.ToMatrix44();

                gltf.Append("\t\t\t").Append(seperator).Append("\"matrix\": [\n");
                gltf.Append("\t\t\t\t").Append(m.A.X).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.A.Y).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.A.Z).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.A.W).Append(",\n");
                gltf.Append("\t\t\t\t").Append(m.B.X).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.B.Y).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.B.Z).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.B.W).Append(",\n");
                gltf.Append("\t\t\t\t").Append(m.C.X).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.C.Y).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.C.Z).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.C.W).Append(",\n");
                gltf.Append("\t\t\t\t").Append(m.D.X).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.D.Y).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.D.Z).Append(",\t");
                gltf.Append("\t\t\t\t").Append(m.D.W).Append("\n");
                gltf.Append("\t\t\t]\n");

                seperator = ",";
            }

            if (node.mMeshID >= 0)
            {
                gltf.Append("\t\t\t").Append(seperator).Append("\"mesh\": ");
                gltf.Append(node.mMeshID);
                gltf.Append("\n");
                seperator = ",";
            }
            else if (node.mCameraID >= 0)
            {
                gltf.Append("\t\t\t").Append(seperator).Append("\"camera\": ");
                gltf.Append(node.mCameraID);
                gltf.Append("\n");
                seperator = ",";
            }
            else if (node.mLightID >= 0)
            {
                // Lights are not a core glTF node property, so the light index goes under the
                // node's KHR_lights_punctual extension and points into the lights list that
                // WriteAll writes at the top level.
                gltf.Append("\t\t\t").Append(seperator).Append("\"extensions\" : {\n");
                gltf.Append("\t\t\t\t\"KHR_lights_punctual\" : {\n");
                gltf.Append("\t\t\t\t\t\"light\" : ").Append(node.mLightID).Append("\n");
                gltf.Append("\t\t\t\t}\n");
                gltf.Append("\t\t\t}\n");
                seperator = ",";
            }

            gltf.Append("\t\t\t").Append(seperator).Append("\"name\": \"");
            gltf.Append(GltfScene.GetSafeNodeName(node.mName)).Append("\"");


            gltf.Append("\t\t}\n");
        }

        /// <summary>
        /// Writes a primitive's "extensions" object with a leading comma, because WritePrimitive
        /// always writes "material" just before it. Only the Draco extension gets a body, made of
        /// its buffer view and its attribute name/value pairs; any other extension type is written
        /// as an empty object under its name. Nothing is written when the list is empty.
        /// </summary>
        private void WritePrimitiveExtensions(StringBuilder gltf, GltfPrimitive primitive)
        {
            if (primitive.mExtensions.Count > 0)
            {
                string separator = "";
                gltf.Append("\t\t\t\t\t\t,\"extensions\": {\n");
                foreach (var extension in primitive.mExtensions)
                {
                    gltf.Append(separator).Append("\t\t\t\t\t\t\t\"").Append(extension.mName).Append("\": {\n");                    
                    if(extension is GltfPrimitiveDracoExtension)
                    {
                        var de = extension as GltfPrimitiveDracoExtension;

                        gltf.Append("\t\t\t\t\t\t\t\t\"bufferView\": ").Append(de.mBufferView).Append(",\n");
                        gltf.Append("\t\t\t\t\t\t\t\t\"attributes\": {\n");
                        for (int i = 0; i < de.mAttributes.Count; i++)
                        {
                            var a = de.mAttributes[i];
                            // A comma follows every attribute except the last; three attributes
                            // get ",", "," and "".
                            string seperator = ((i < de.mAttributes.Count-1)) ? "," : "";
                            gltf.Append("\t\t\t\t\t\t\t\t\t\"").Append(a.Item1).Append("\": \"").Append(a.Item2).Append("\"" + seperator + "\n");
                        }
                        gltf.Append("\t\t\t\t\t\t\t\t}\n");
                    }
                    gltf.Append("\t\t\t\t\t\t\t}\n");
                    separator = ",";
                }
                gltf.Append("\t\t\t\t\t\t}\n");
            }
        }

        /// <summary>
        /// Writes one primitive whose POSITION, NORMAL and TEXCOORD_0 attributes are always
        /// referenced, so mPositionID, mNormalID and mTexUVID must be valid accessor IDs.
        /// TEXCOORD_1 and COLOR_0 appear only when their IDs are non-negative. Mode 4 is TRIANGLES
        /// in glTF.
        /// </summary>
        private void WritePrimitive(StringBuilder gltf, GltfPrimitive primitive)
        {
            gltf.Append("\t\t\t\t{\n");
            gltf.Append("\t\t\t\t\t\"attributes\" : {\n");
            gltf.Append("\t\t\t\t\t\"POSITION\" : ").Append(primitive.mPositionID).Append("\n");
            gltf.Append("\t\t\t\t\t,\"NORMAL\" : ").Append(primitive.mNormalID).Append("\n");
            gltf.Append("\t\t\t\t\t,\"TEXCOORD_0\" : ").Append(primitive.mTexUVID).Append("\n");
            if (primitive.mTexUV2ID >= 0)
            {
                gltf.Append("\t\t\t\t\t,\"TEXCOORD_1\" : ").Append(primitive.mTexUV2ID).Append("\n");
            }

            if (primitive.mVertexColorsID >= 0)
            {
                gltf.Append("\t\t\t\t\t,\"COLOR_0\" : ").Append(primitive.mVertexColorsID).Append("\n");
            }
            gltf.Append("\t\t\t\t\t},\n");
            gltf.Append("\t\t\t\t\t\"indices\" : ").Append(primitive.mIndicesID).Append(",\n");
            gltf.Append("\t\t\t\t\t\"mode\": 4,\n");
            // A primitive with no material gets the shared default material here, during writing.
            // This can add a material to mMaterials, which works because WriteAll writes meshes
            // before materials; moving the materials section earlier would leave that ID pointing
            // past the end of the array.
            if (primitive.mMaterialID < 0)
            {
                primitive.mMaterialID = this.GetDefaultMaterial();
            }
            gltf.Append("\t\t\t\t\t\"material\" : ").Append(primitive.mMaterialID).Append("\n");
            WritePrimitiveExtensions(gltf, primitive);
            gltf.Append("\t\t\t\t}");
        }
        /// <summary>
        /// Writes each primitive in list order, separated by commas, with a newline after the last
        /// one.
        /// </summary>
        private void WriteMesh(StringBuilder gltf, GltfMesh mesh)
        {
            gltf.Append("\t\t{\n");
            gltf.Append("\t\t\t\"primitives\" : [\n");
            int count = mesh.mPrimitives.Count;
            var prims = mesh.mPrimitives.ToArray();
            for (int i = 0; i < count; ++i)
            {
                WritePrimitive(gltf, prims[i]);
                if (i < count - 1)
                    gltf.Append(",\n");
                else
                    gltf.Append("\n");
            }
            gltf.Append("\t\t\t]\n");
            gltf.Append("\t\t}");
        }

        /// <summary>
        /// "bufferView" and "byteOffset" are written only when the accessor has a view, while
        /// componentType, count and type are always written. min and max are written when present,
        /// with one value per component of the type, so those arrays must hold at least that many
        /// entries. Each value is formatted with "G9", nine significant digits, and Render's
        /// invariant culture gives a '.' decimal point.
        /// </summary>
        private void WriteAccessor(StringBuilder gltf, GltfAccessor accessor)
        {
            gltf.Append("\t\t\t{\n");
            if (accessor.mBufferViewID >= 0)
            {
                gltf.Append("\t\t\t\t\"bufferView\": ").Append(accessor.mBufferViewID).Append(",\n");
                gltf.Append("\t\t\t\t\"byteOffset\" : ").Append(accessor.mByteOffset).Append(",\n");
            }
            gltf.Append("\t\t\t\t\"componentType\" : ").Append(accessor.mComponentType).Append(",\n");
            gltf.Append("\t\t\t\t\"count\" : ").Append(accessor.mCount).Append(",\n");
            gltf.Append("\t\t\t\t\"type\" : \"");
            switch (accessor.mType)
            {
                case GltfAccessor.DataType.Scalar:
                    gltf.Append("SCALAR");
                    break;
                case GltfAccessor.DataType.Vec2:
                    gltf.Append("VEC2");
                    break;
                case GltfAccessor.DataType.Vec3:
                    gltf.Append("VEC3");
                    break;
                case GltfAccessor.DataType.Vec4:
                    gltf.Append("VEC4");
                    break;
            }
            gltf.Append("\"\n");

            if (accessor.mMin != null)
            {
                gltf.Append("\t\t\t\t\t\t\t\t,\"min\": [");

                switch (accessor.mType)
                {
                    case GltfAccessor.DataType.Scalar:
                        gltf.Append(accessor.mMin[0].ToString("G9"));
                        break;
                    case GltfAccessor.DataType.Vec2:
                        gltf.Append(accessor.mMin[0].ToString("G9")).Append(",").Append(accessor.mMin[1].ToString("G9"));
                        break;
                    case GltfAccessor.DataType.Vec3:
                        gltf.Append(accessor.mMin[0].ToString("G9")).Append(",").Append(accessor.mMin[1].ToString("G9")).Append(",").Append(accessor.mMin[2].ToString("G9"));
                        break;
                    case GltfAccessor.DataType.Vec4:
                        gltf.Append(accessor.mMin[0].ToString("G9")).Append(",").Append(accessor.mMin[1].ToString("G9")).Append(",").Append(accessor.mMin[2].ToString("G9")).Append(",").Append(accessor.mMin[3].ToString("G9"));
                        break;
                }
                gltf.Append("]\n");
            }

            if (accessor.mMax != null)
            {
                gltf.Append("\t\t\t\t\t\t\t\t,\"max\": [");

                switch (accessor.mType)
                {
                    case GltfAccessor.DataType.Scalar:
                        gltf.Append(accessor.mMax[0].ToString("G9"));
                        break;
                    case GltfAccessor.DataType.Vec2:
                        gltf.Append(accessor.mMax[0].ToString("G9")).Append(",").Append(accessor.mMax[1].ToString("G9"));
                        break;
                    case GltfAccessor.DataType.Vec3:
                        gltf.Append(accessor.mMax[0].ToString("G9")).Append(",").Append(accessor.mMax[1].ToString("G9")).Append(",").Append(accessor.mMax[2].ToString("G9"));
                        break;
                    case GltfAccessor.DataType.Vec4:
                        gltf.Append(accessor.mMax[0].ToString("G9")).Append(",").Append(accessor.mMax[1].ToString("G9")).Append(",").Append(accessor.mMax[2].ToString("G9")).Append(",").Append(accessor.mMax[3].ToString("G9"));
                        break;
                }
                gltf.Append("]\n");
            }
            gltf.Append("\t\t\t}");
        }

        /// <summary>
        /// buffer, byteOffset and byteLength are always written from the view's fields, while
        /// byteStride and target are left out when they are zero or less.
        /// </summary>
        private void WriteBufferView(StringBuilder gltf, GltfBufferView bufferView)
        {
            gltf.Append("\t\t\t{\n");
            gltf.Append("\t\t\t\t\"buffer\": ").Append(bufferView.mBufferID).Append("\n");
            gltf.Append("\t\t\t\t,\"byteOffset\" : ").Append(bufferView.mByteOffset).Append("\n");
            gltf.Append("\t\t\t\t,\"byteLength\" : ").Append(bufferView.mByteLenght).Append("\n");
            if (bufferView.mByteStride > 0)
            {
                gltf.Append("\t\t\t\t,\"byteStride\" : ").Append(bufferView.mByteStride).Append("\n");
            }
            if (bufferView.mTarget > 0)
            {
                gltf.Append("\t\t\t\t,\"target\" : ").Append(bufferView.mTarget).Append("\n");
            }
            gltf.Append("\t\t\t}");
        }

        /// <summary>
        /// "uri" is written only for a non-empty mURI, so a buffer without one has just its
        /// byteLength, which glTF allows for a buffer held in a GLB binary chunk.
        /// </summary>
        private void WriteBuffer(StringBuilder gltf, GltfBuffer buffer)
        {
            gltf.Append("\t\t\t{\n");
            gltf.Append("\t\t\t\t\"byteLength\": ").Append(buffer.mByteLenght).Append("\n");
            if (buffer.mURI != null && buffer.mURI.Length > 0)
            {
                gltf.Append("\t\t\t\t,\"uri\" : \"").Append(buffer.mURI).Append("\"\n");
            }
            gltf.Append("\t\t\t}");
        }

        /// <summary>
        /// Adds a KHR_texture_transform block to a texture reference when the material holds a
        /// texture extension for that texture ID, and writes nothing otherwise. The block starts
        /// with a comma, so it must come after the "index" line inside the texture object. The
        /// stored extension is read as a GltfTextureTransformMaterialExtension to get its offset,
        /// rotation and scale.
        /// </summary>
        private void WriteTextureExtension(StringBuilder gltf, GltfMaterial material, int id)
        {
            var ext = material.GetTextureExtension(id);
            if (ext != null)
            {
                var materialExtension = ext as GltfTextureTransformMaterialExtension;
                gltf.Append("\t\t\t\t\t\t,\"extensions\": {\n");
                gltf.Append("\t\t\t\t\t\t\t\"KHR_texture_transform\": {\n");
                gltf.Append("\t\t\t\t\t\t\t\t\"offset\": [").Append(materialExtension.mOffset.X).Append(",").Append(materialExtension.mOffset.Y).Append("],\n");
                gltf.Append("\t\t\t\t\t\t\t\t\"rotation\": ").Append(materialExtension.mRotation).Append(",\n");
                gltf.Append("\t\t\t\t\t\t\t\t\"scale\": [").Append(materialExtension.mScale.X).Append(", ").Append(materialExtension.mScale.Y).Append("]\n");
                gltf.Append("\t\t\t\t\t\t\t}\n");
                gltf.Append("\t\t\t\t\t\t}\n");
            }
        }

        /// <summary>
        /// Writes a material's "extensions" object with a leading comma, with one member per
        /// mExtensions entry, named by mName. The body depends on the runtime type: unlit has none,
        /// and each other known type writes its factors plus any texture references whose IDs are
        /// non-negative, each followed by its optional transform. Inside a body, separator controls
        /// the commas between properties.
        /// </summary>
        private void WriteMaterialExtensions(StringBuilder gltf, GltfMaterial material)
        {
            if (material.mExtensions.Count > 0)
            {
                string separator = "";
                gltf.Append("\t\t\t\t\t\t,\"extensions\": {\n");
                foreach (var extension in material.mExtensions)
                {
                    gltf.Append(separator).Append("\t\t\t\t\t\t\t\"").Append(extension.mName).Append("\": {\n");


                    if(extension is GltfUnlitMaterialExtension)
                    {
                        /* unlit needs no data */
                    }
                    else if (extension is GltfSpecularGlossinessMaterialExtension)
                    {
                        // Specular-glossiness: diffuseFactor has four components and
                        // specularFactor three, each optional texture is written between them, and
                        // glossinessFactor closes the body.
                        var specExtension = extension as GltfSpecularGlossinessMaterialExtension;

                        separator = "";
                        gltf.Append("\t\t\t\t\t\t\t\t\"diffuseFactor\": [").Append(specExtension.mDiffuseFactor.X).Append(",").Append(specExtension.mDiffuseFactor.Y).Append(", ").Append(specExtension.mDiffuseFactor.Z).Append(", ").Append(specExtension.mDiffuseFactor.W).Append("],\n");

                        if (specExtension.mDiffuseFactorTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t\"diffuseTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(specExtension.mDiffuseFactorTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, specExtension.mDiffuseFactorTextureID);
                            gltf.Append("\t\t\t\t\t},\n");
                        }

                        gltf.Append("\t\t\t\t\t\t\t\t\"specularFactor\": [").Append(specExtension.mSpecularFactor.X).Append(",").Append(specExtension.mSpecularFactor.Y).Append(", ").Append(specExtension.mSpecularFactor.Z).Append("],\n");

                        if (specExtension.mSpecularGlossinessTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t\"specularGlossinessTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(specExtension.mSpecularGlossinessTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, specExtension.mSpecularGlossinessTextureID);
                            gltf.Append("\t\t\t\t\t},\n");
                        }

                        gltf.Append("\t\t\t\t\t\t\t\t\"glossinessFactor\": ").Append(specExtension.mGlossinessFactor).Append("\n");
                    }

                    // Transmission: the optional texture comes first and ends with a comma, so
                    // transmissionFactor, always written, can follow without one.
                    if (extension is Extensions.GltfMaterialTransmissionExtension)
                    {
                        var transExtension = extension as Extensions.GltfMaterialTransmissionExtension;

                        if (transExtension.transmissionTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t\"transmissionTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(transExtension.transmissionTextureID).Append("\n");

                            WriteTextureExtension(gltf, material, transExtension.transmissionTextureID);
                            gltf.Append("\t\t\t\t\t},\n");
                        }
                        gltf.Append("\t\t\t\t\t\t\t\t\"transmissionFactor\": ").Append(transExtension.transmissionFactor).Append("\n");
                    }


                    // Volume: attenuationDistance is written first, then attenuationColor with
                    // three components, comma-prefixed.
                    if (extension is Extensions.GltfMaterialVolumeExtension)
                    {
                        var volExtension = extension as Extensions.GltfMaterialVolumeExtension;

                        separator = "";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"attenuationDistance\": ").Append(volExtension.attenuationDistance).Append("\n");


                        separator = ",";
                        gltf.Append("\t\t\t\t\t").Append(separator).Append("\"attenuationColor\": [\n");

                        gltf.Append("\t\t\t\t\t\t").Append(volExtension.attenuationColor.X).Append(", ").Append(volExtension.attenuationColor.Y).Append(", ").Append(volExtension.attenuationColor.Z).Append("\n");
                        gltf.Append("\t\t\t\t\t]\n");
                        separator = ",";
                    }


                    // IOR: the body is the single "ior" value.
                    if(extension is Extensions.GltfMaterialIORExtension)
                    {
                        var iorExtension = extension as Extensions.GltfMaterialIORExtension;

                        separator = "";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"ior\": ").Append(iorExtension.ior).Append("\n");
                    }


                    // Specular: up to two textures come first, each comma-prefixed once something
                    // came before it; then specularFactor and the three-component
                    // specularColorFactor follow.
                    if (extension is Extensions.GltfMaterialSpecularExtension)
                    {
                        var specExtension = extension as Extensions.GltfMaterialSpecularExtension;

                        separator = "";
                        if (specExtension.specularColorTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t\"specularColorTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(specExtension.specularColorTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, specExtension.specularColorTextureID);
                            gltf.Append("\t\t\t\t\t}\n");
                            separator = ",";
                        }

                        if (specExtension.specularFactorTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"specularTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(specExtension.specularFactorTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, specExtension.specularFactorTextureID);
                            gltf.Append("\t\t\t\t\t},\n");
                            separator = ",";
                        }
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"specularFactor\": ").Append(specExtension.specularFactor).Append("\n");

                        separator = ",";
                        gltf.Append("\t\t\t\t\t").Append(separator).Append("\"specularColorFactor\": [\n");

                        gltf.Append("\t\t\t\t\t\t").Append(specExtension.specularColor.X).Append(", ").Append(specExtension.specularColor.Y).Append(", ").Append(specExtension.specularColor.Z).Append("\n");
                        gltf.Append("\t\t\t\t\t]\n");
                        separator = ",";
                    }


                    // Anisotropy: the optional texture ends with its own comma, then
                    // anisotropyStrength and a comma-prefixed anisotropyRotation follow.
                    if (extension is Extensions.GltfMaterialAnisotropyExtension)
                    {
                        var anisoExtension = extension as Extensions.GltfMaterialAnisotropyExtension;

                        if (anisoExtension.anisotropyTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t\"anisotropyTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(anisoExtension.anisotropyTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, anisoExtension.anisotropyTextureID);
                            gltf.Append("\t\t\t\t\t},\n");
                        }
                        separator = "";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"anisotropyStrength\": ").Append(anisoExtension.anisotropyStrength).Append("\n");
                        separator = ",";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"anisotropyRotation\": ").Append(anisoExtension.anisotropyRotation).Append("\n");
                    }


                    // Sheen: up to two textures come first, then the three-component
                    // sheenColorFactor and the comma-prefixed sheenRoughnessFactor.
                    if (extension is Extensions.GltfMaterialSheenExtension)
                    {
                        var sheenExtension = extension as Extensions.GltfMaterialSheenExtension;

                        separator = "";
                        if (sheenExtension.sheenColorTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t\"sheenColorTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(sheenExtension.sheenColorTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, sheenExtension.sheenColorTextureID);
                            gltf.Append("\t\t\t\t\t}\n");
                            separator = ",";
                        }

                        if (sheenExtension.sheenRoughnessTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"sheenRoughnessTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(sheenExtension.sheenRoughnessTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, sheenExtension.sheenRoughnessTextureID);
                            gltf.Append("\t\t\t\t\t},\n");
                            separator = ",";
                        }
                        separator = "";
                        gltf.Append("\t\t\t\t\t").Append(separator).Append("\"sheenColorFactor\": [\n");

                        gltf.Append("\t\t\t\t\t\t").Append(sheenExtension.sheenColorFactor.X).Append(", ").Append(sheenExtension.sheenColorFactor.Y).Append(", ").Append(sheenExtension.sheenColorFactor.Z).Append("\n");
                        gltf.Append("\t\t\t\t\t]\n");
                        separator = ",";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"sheenRoughnessFactor\": ").Append(sheenExtension.sheenRoughnessFactor).Append("\n");
                    }

                    // Emissive strength: the body is the single "emissiveStrength" value.
                    if(extension is Extensions.GltfMaterialEmissiveStrengthExtension)
                    {
                        var emissiveExtension = extension as Extensions.GltfMaterialEmissiveStrengthExtension;

                        separator = "";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"emissiveStrength\": ").Append(emissiveExtension.emissiveStrength).Append("\n");
                    }


                    // Clear coat: up to three textures, each comma-prefixed once an earlier one
                    // was written, followed by clearcoatFactor and clearcoatRoughnessFactor.
                    if (extension is Extensions.GltfMaterialClearCoatExtension)
                    {
                        var clearcoat = extension as Extensions.GltfMaterialClearCoatExtension;

                        separator = "";
                        if (clearcoat.clearcoatTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"clearcoatTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(clearcoat.clearcoatTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, clearcoat.clearcoatTextureID);
                            gltf.Append("\t\t\t\t\t}\n");
                            separator = ",";
                        }
                        if (clearcoat.clearcoatRoughnessTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"clearcoatRoughnessTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(clearcoat.clearcoatRoughnessTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, clearcoat.clearcoatRoughnessTextureID);
                            gltf.Append("\t\t\t\t\t}\n");
                            separator = ",";
                        }
                        if (clearcoat.clearcoatNormalTextureID >= 0)
                        {
                            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"clearcoatNormalTexture\": {\n");
                            gltf.Append("\t\t\t\t\t\t\"index\": ").Append(clearcoat.clearcoatNormalTextureID).Append("\n");
                            WriteTextureExtension(gltf, material, clearcoat.clearcoatNormalTextureID);
                            gltf.Append("\t\t\t\t\t}\n");
                            separator = ",";
                        }
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"clearcoatFactor\": ").Append(clearcoat.clearcoatFactor).Append("\n");
                        separator = ",";
                        gltf.Append("\t\t\t\t\t\t\t\t").Append(separator).Append("\"clearcoatRoughnessFactor\": ").Append(clearcoat.clearcoatRoughnessFactor).Append("\n");

                    }
                    // Closes this extension's object; separator becomes "," so the next
                    // extension's name gets a leading comma.
                    gltf.Append("\t\t\t\t\t\t\t}\n");
                    separator = ",";
                }
                gltf.Append("\t\t\t\t\t\t}\n");
            }
        }
        /// <summary>
        /// Properties come in this order: name, normalTexture, emissiveFactor, emissiveTexture,
        /// occlusionTexture, pbrMetallicRoughness, alphaMode, doubleSided, then extensions. The
        /// name line ends in its own comma, so normalTexture needs no leading separator.
        /// emissiveFactor is always written, so every property after it is comma-prefixed.
        /// </summary>
        private void WriteMaterial(StringBuilder gltf, GltfMaterial material)
        {
            gltf.Append("\t\t\t{\n");
            string separator = "";
            if (material.mName != null && material.mName.Length > 0)
            {
                gltf.Append("\t\t\t\t\"name\": \"").Append(GltfScene.GetSafeNodeName(material.mName)).Append("\",\n");
            }

            if (material.mNormalTextureID >= 0)
            {
                gltf.Append("\t\t\t\t\t").Append(separator).Append("\"normalTexture\": {\n");
                gltf.Append("\t\t\t\t\t\t\"index\": ").Append(material.mNormalTextureID).Append(",\n");
                // The stored normal map scale is multiplied by 0.3 on output, so an
                // mNormalMapScale of 2 is written as 0.6; the material itself is not changed.
                gltf.Append("\t\t\t\t\t\t\"scale\": ").Append(material.mNormalMapScale * 0.3f).Append("\n");
                WriteTextureExtension(gltf, material, material.mNormalTextureID);
                gltf.Append("\t\t\t\t\t}\n");
                separator = ",";
            }

            gltf.Append("\t\t\t\t").Append(separator).Append("\"emissiveFactor\": [\n");
            gltf.Append("\t\t\t\t\t").Append(material.mEmission.X).Append(", ").Append(material.mEmission.Y).Append(", ").Append(material.mEmission.Z).Append("\n");
            gltf.Append("\t\t\t\t]\n");
            separator = ",";
            if (material.mEmissionTextureID >= 0)
            {
                gltf.Append("\t\t\t\t\t").Append(separator).Append("\"emissiveTexture\": {\n");
                gltf.Append("\t\t\t\t\t\t\"index\": ").Append(material.mEmissionTextureID).Append("\n");
                WriteTextureExtension(gltf, material, material.mEmissionTextureID);
                gltf.Append("\t\t\t\t\t}\n");
                separator = ",";
            }

            if (material.mAOTextureID >= 0)
            {
                gltf.Append("\t\t\t\t\t").Append(separator).Append("\"occlusionTexture\": {\n");
                gltf.Append("\t\t\t\t\t\t\"index\": ").Append(material.mAOTextureID).Append("\n");
                gltf.Append("\t\t\t\t\t\t,\"strength\": 1.0\n");
                // Occlusion reads the second UV set at full strength, and WritePrimitive writes
                // TEXCOORD_1 only for primitives whose mTexUV2ID is set.
                gltf.Append("\t\t\t\t\t\t,\"texCoord\": 1\n");
                WriteTextureExtension(gltf, material, material.mAOTextureID);
                gltf.Append("\t\t\t\t\t}\n");
                separator = ",";
            }


            // Inside pbrMetallicRoughness, separator starts empty again, because baseColorTexture,
            // when present, is the first member.
            gltf.Append("\t\t\t\t").Append(separator).Append("\"pbrMetallicRoughness\": {\n");
            separator = "";
            if (material.mBaseColorTextureID >= 0)
            {
                gltf.Append("\t\t\t\t\t\"baseColorTexture\": {\n");
                gltf.Append("\t\t\t\t\t\t\"index\": ").Append(material.mBaseColorTextureID).Append("\n");
                WriteTextureExtension(gltf, material, material.mBaseColorTextureID);
                gltf.Append("\t\t\t\t\t}\n");
                separator = ",";
            }

            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"baseColorFactor\": [\n");
            gltf.Append("\t\t\t\t\t\t").Append(material.mBaseColor.X).Append(", ").Append(material.mBaseColor.Y).Append(", ").Append(material.mBaseColor.Z).Append(", ").Append(material.mBaseColor.W).Append("\n");
            gltf.Append("\t\t\t\t\t]\n");
            separator = ",";

            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"metallicFactor\": ").Append(material.mMetallicFactor).Append("\n");
            separator = ",";
            gltf.Append("\t\t\t\t\t").Append(separator).Append("\"roughnessFactor\": ").Append(material.mRoughnessFactor).Append("\n");
            separator = ",";

            if (material.mMetallicRoughnessTextureID >= 0)
            {
                gltf.Append("\t\t\t\t\t").Append(separator).Append("\"metallicRoughnessTexture\": {\n");
                gltf.Append("\t\t\t\t\t\t\"index\": ").Append(material.mMetallicRoughnessTextureID).Append("\n");
                WriteTextureExtension(gltf, material, material.mMetallicRoughnessTextureID);
                gltf.Append("\t\t\t\t\t}\n");
                separator = ",";
            }
            gltf.Append("\t\t\t\t}\n");
            separator = ",";

            // The three alpha modes are written as glTF's "BLEND", "MASK" and "OPAQUE" strings.
            gltf.Append("\t\t\t\t").Append(separator).Append("\"alphaMode\": ");
            if (material.mAlphaMode == GltfMaterial.EAlphaMode.Blend)
            {
                gltf.Append("\"BLEND\"\n");
            }
            else if (material.mAlphaMode == GltfMaterial.EAlphaMode.Mask)
            {
                gltf.Append("\"MASK\"\n");
            }
            else if (material.mAlphaMode == GltfMaterial.EAlphaMode.Opaque)
            {
                gltf.Append("\"OPAQUE\"\n");
            }

            gltf.Append("\t\t\t\t").Append(separator).Append("\"doubleSided\": ").Append(material.mDoubleSided ? "true" : "false").Append("\n");

            WriteMaterialExtensions(gltf, material);
            gltf.Append("\t\t\t}");
        }

        /// <summary>
        /// The output form depends on whether an image source has a buffer view. With a view, the
        /// sampler, if any, and the source are written. Without one, both the sampler and source
        /// IDs must be non-negative, and the source's file name is added as the texture name.
        /// </summary>
        private void WriteTexture(StringBuilder gltf, GltfTexture texture)
        {
            if (mTexturesSources[texture.mID].mBufferViewID >= 0)
            {
                gltf.Append("\t\t\t{\n");
                if (texture.mSamplerId >= 0)
                {
                    gltf.Append("\t\t\t\t\"sampler\": ").Append(texture.mSamplerId).Append(",\n");
                }
                gltf.Append("\t\t\t\t\"source\": ").Append(texture.mSourceId).Append("\n");
                gltf.Append("\t\t\t}");
            }
            else if (texture.mSamplerId >= 0 && texture.mSourceId >= 0)
            {
                var src = mTexturesSources[texture.mSourceId];
                gltf.Append("\t\t\t{\n");
                gltf.Append("\t\t\t\t\"sampler\": ").Append(texture.mSamplerId).Append(",\n");
                gltf.Append("\t\t\t\t\"source\": ").Append(texture.mSourceId).Append(",\n");
                gltf.Append("\t\t\t\t\"name\": \"").Append(src.mURI).Append("\"\n");
                gltf.Append("\t\t\t}");
            }
        }

        /// <summary>
        /// An image with a buffer view is written by that view, plus its MIME type when non-empty,
        /// and mMimeType must not be null in that case. Any other image is written by uri, which is
        /// the file name stored by AddTextureToScene.
        /// </summary>
        private void WriteTextureSource(StringBuilder gltf, GltfTextureSource source)
        {
            gltf.Append("\t\t\t{\n");
            if (source.mBufferViewID >= 0)
            {
                if (source.mMimeType.Length > 0)
                {
                    gltf.Append("\t\t\t\t\"mimeType\": \"").Append(source.mMimeType).Append("\",\n");
                }
                gltf.Append("\t\t\t\t\"bufferView\": ").Append(source.mBufferViewID).Append("\n");
            }
            else
            {
                gltf.Append("\t\t\t\t\"uri\": \"").Append(source.mURI).Append("\"\n");
            }
            gltf.Append("\t\t\t}");
        }

        /// <summary>
        /// Perspective cameras get an aspect ratio and a vertical field of view, orthographic ones
        /// get xmag and ymag. Both kinds use fixed clipping planes, znear 0.01 and zfar 100,
        /// whatever the scene size. yfov is written as stored, and glTF reads it in radians.
        /// </summary>
        private void WriteCamera(StringBuilder gltf, GltfCamera camera)
        {
            gltf.Append("\t\t{\n");
            if (camera.mIsPerspective)
            {
                gltf.Append("\t\t\t\"type\": \"perspective\",\n");
                gltf.Append("\t\t\t\"perspective\" : {\n");
                gltf.Append("\t\t\t\t\"aspectRatio\": ").Append(camera.mAspectRatio).Append(",\n");
                gltf.Append("\t\t\t\t\"yfov\" : ").Append(camera.mVertFOV).Append(",\n");
                gltf.Append("\t\t\t\t\"zfar\" : 100,\n");
                gltf.Append("\t\t\t\t\"znear\" : 0.01\n");
                gltf.Append("\t\t\t}\n");
            }
            else
            {
                gltf.Append("\t\t\t\"type\": \"orthographic\",\n");
                gltf.Append("\t\t\t\"orthographic\" : {\n");
                gltf.Append("\t\t\t\t\"xmag\": ").Append(camera.mXmag).Append(",\n");
                // ymag is joined with + rather than appended, but both ways format the number with
                // the current culture, which Render sets to invariant.
                gltf.Append("\t\t\t\t\"ymag\" : " + camera.mYmag).Append(",\n");
                gltf.Append("\t\t\t\t\"zfar\" : 100,\n");
                gltf.Append("\t\t\t\t\"znear\" : 0.01\n");
                gltf.Append("\t\t\t}\n");
            }
            gltf.Append("\t\t}\n");
        }

        /// <summary>
        /// Writes one KHR_lights_punctual light with its name, RGB colour, intensity and type. Spot
        /// lights also get inner and outer cone angles, so their type line ends in a comma.
        /// </summary>
        private void WriteLight(StringBuilder gltf, GltfLight light)
        {
            gltf.Append("\t\t{\n");
            gltf.Append("\t\t\t\"name\": \"").Append(light.mName).Append("\",\n");
            gltf.Append("\t\t\t\"color\": [\n");
            gltf.Append("\t\t\t\t\t").Append(light.mColor.X).Append(", ").Append(light.mColor.Y).Append(", ").Append(light.mColor.Z).Append("\n");
            gltf.Append("\t\t\t\t],\n");
            gltf.Append("\t\t\t\"intensity\": ").Append(light.mIntensity).Append(",\n");

            gltf.Append("\t\t\t\"type\": ");
            switch (light.mLightType)
            {
                case GltfLight.ELightType.Light_Directional:
                    gltf.Append("\"directional\"\n");
                    break;
                case GltfLight.ELightType.Light_Point:
                    gltf.Append("\"point\"\n");
                    break;
                case GltfLight.ELightType.Light_Spot:
                    gltf.Append("\"spot\",\n");
                    gltf.Append("\t\t\t\"innerConeAngle\": ").Append(light.mInnerConeAngle).Append(",\n");
                    gltf.Append("\t\t\t\"outerConeAngle\": ").Append(light.mOuterConeAngle).Append("\n");
                    break;
            }
            gltf.Append("\t\t}\n");
        }

        /// <summary>
        /// The filter and wrap enums are cast to int and written as numbers, so their underlying
        /// values must be glTF's numeric sampler codes; every sampler is named "DefaultSampler".
        /// </summary>
        private void WriteSampler(StringBuilder gltf, GltfSampler sampler)
        {
            int magFilter = (int)sampler.mMagFilter;
            int minFilter = (int)sampler.mMinFilter;
            int wrapS = (int)sampler.mWrapS;
            int wrapT = (int)sampler.mWrapT;

            gltf.Append("\t\t\t{\n");
            gltf.Append("\t\t\t\t\"magFilter\": ").Append(magFilter).Append(",\n");
            gltf.Append("\t\t\t\t\"minFilter\" : ").Append(minFilter).Append(",\n");
            gltf.Append("\t\t\t\t\"wrapS\" : ").Append(wrapS).Append(",\n");
            gltf.Append("\t\t\t\t\"wrapT\" : ").Append(wrapT).Append(",\n");
            gltf.Append("\t\t\t\t\"name\": \"DefaultSampler\"\n");
            gltf.Append("\t\t\t}");
        }

        /// <summary>
        /// Writes one sampler per channel and then one channel per sampler, with channel i pointing
        /// at sampler i; three channels give samplers 0 to 2 and channels whose "sampler" values
        /// are 0, 1 and 2. In each sampler, the input accessor holds the key times and the output
        /// accessor holds the values.
        /// </summary>
        private void WriteAnimation(StringBuilder gltf, GltfAnimation anim)
        {
            gltf.Append("\t\t\t\t{\n");

            gltf.Append("\t\t\t\t\t\"name\" : \"").Append(anim.mName).Append("\",\n");

            gltf.Append("\t\t\t\t\t\"samplers\" : [\n");

            for (int i = 0; i < anim.mChannels.Count; ++i)
            {
                GltfAnimationChannel c = anim.mChannels[i];
                gltf.Append("\t\t\t\t\t{\n");
                gltf.Append("\t\t\t\t\t\t\"input\" : ").Append(c.mKeyAccessorId).Append(",\n");

                gltf.Append("\t\t\t\t\t\t\"interpolation\" : ");
                switch (c.mInterpolation)
                {
                    case GltfAnimationChannel.InterpolationType.INTERPOLATION_LINEAR:
                        gltf.Append("\"LINEAR\",\n");
                        break;

                    case GltfAnimationChannel.InterpolationType.INTERPOLATION_STEP:
                        gltf.Append("\"STEP\",\n");
                        break;

                    case GltfAnimationChannel.InterpolationType.INTERPOLATION_CATMULLROMSPLINE:
                        gltf.Append("\"CATMULLROMSPLINE\",\n");
                        break;

                    case GltfAnimationChannel.InterpolationType.INTERPOLATION_CUBICSPLINE:
                        gltf.Append("\"CUBICSPLINE\",\n");
                        break;
                }

                gltf.Append("\t\t\t\t\t\t\"output\" :").Append(c.mAccessorId).Append("\n");

                gltf.Append("\t\t\t\t\t}");
                if (i < anim.mChannels.Count - 1)
                {
                    gltf.Append(",");
                }
                gltf.Append("\n");
            }
            gltf.Append("\t\t\t\t\t],\n");

            gltf.Append("\t\t\t\t\t\"channels\" : [\n");

            for (int i = 0; i < anim.mChannels.Count; ++i)
            {
                GltfAnimationChannel c = anim.mChannels[i];
                gltf.Append("\t\t\t\t\t{\n");
                gltf.Append("\t\t\t\t\t\t\"sampler\" : ").Append(i).Append(",\n");

                gltf.Append("\t\t\t\t\t\t\"target\" : {\n");
                gltf.Append("\t\t\t\t\t\t\t\"node\" : ").Append(c.mTargetId).Append(",\n");
                gltf.Append("\t\t\t\t\t\t\t\"path\" : ");
                // The target path names the node property being animated; together with the node
                // ID, it tells a viewer which of that node's transform parts to drive.
                switch (c.mPath)
                {
                    case GltfAnimationChannel.PathType.PATH_TRANSLATION:
                        gltf.Append("\"translation\"\n");
                        break;

                    case GltfAnimationChannel.PathType.PATH_ROTATION:
                        gltf.Append("\"rotation\"\n");
                        break;

                    case GltfAnimationChannel.PathType.PATH_SCALE:
                        gltf.Append("\"scale\"\n");
                        break;
                }
                gltf.Append("\t\t\t\t\t\t}\n");

                gltf.Append("\t\t\t\t\t}");
                if (i < anim.mChannels.Count - 1)
                {
                    gltf.Append(",");
                }
                gltf.Append("\n");
            }
            gltf.Append("\t\t\t\t\t]\n");
            gltf.Append("\t\t\t\t}");
        }


        /// <summary>
        /// Writes the body of the root object in a fixed order: extension lists, scenes, nodes,
        /// cameras, lights, animations, meshes, accessors, materials, textures, images, samplers,
        /// buffer views and buffers. The node, light, animation, mesh, accessor, material, texture,
        /// image, sampler, buffer view and buffer dictionaries are read by index from 0 to Count-1,
        /// so their keys must be exactly that range; a gap throws KeyNotFoundException.
        /// </summary>
        private void WriteAll(StringBuilder gltf)
        {
            if (mUsedExtensions.Count > 0)
            {
                gltf.Append("\t\"extensionsUsed\": [ ");
                string separator = "";
                foreach (var ext in mUsedExtensions)
                {
                    gltf.Append(separator).Append("\"").Append(ext).Append("\"");
                    separator = ",";
                }
                gltf.Append(" ],\n");
            }

            if (mRequiredExtensions.Count > 0)
            {
                gltf.Append("\t\"extensionsRequired\": [ ");
                string separator = "";
                foreach (var ext in mRequiredExtensions)
                {
                    gltf.Append(separator).Append("\"").Append(ext).Append("\"");
                    separator = ",";
                }
                gltf.Append(" ],\n");
            }


            // printout all roots
            gltf.Append("\t\"scenes\": [\n");
            // Each configuration becomes one glTF scene, named after the configuration and listing
            // its root node IDs; with only the constructor's configuration there is exactly one
            // scene.
            int cc = mConfigurations.Count;
            for (int c = 0; c < cc; ++c)
            {
                var config = mConfigurations[c];

                gltf.Append("\t\t{\n");
                gltf.Append("\t\t\t\"name\": \"").Append(GltfScene.GetSafeNodeName(config.mName)).Append("\",\n");
                gltf.Append("\t\t\t\"nodes\": [\n\t\t\t\t");
                var roots = config.mRoots;
                int rc = roots.Count;
                for (int i = 0; i < rc; ++i)
                {
                    WriteNodeId(gltf, roots[i]);
                    if (i + 1 < rc)
                        gltf.Append(", ");
                }
                gltf.Append("]");
                gltf.Append("\n\t\t}");
                if (c < cc - 1)
                    gltf.Append(",");
                gltf.Append("\n");
            }
            gltf.Append("\t],\n");

            // print out the nodes
            gltf.Append("\t\"nodes\": [\n");
            int nc = mNodes.Count;
            for (int i = 0; i < nc; ++i)
            {
                WriteNode(gltf, mNodes[i]);
                if (i + 1 < nc)
                {
                    gltf.Append(",\n");
                }
            }
            gltf.Append("\t],\n");

            // print out the cameras
            if (mCameras.Count > 0)
            {
                // Only cameras whose IsValid returns true are written, and the whole "cameras" key
                // is left out when none of them is valid.
                List<GltfCamera> validCameras = new List<GltfCamera>();
                foreach (var kv in mCameras)
                {
                    if (kv.Value.IsValid())
                    {
                        validCameras.Add(kv.Value);
                    }
                }

                if (validCameras.Count > 0)
                {
                    gltf.Append("\t\"cameras\": [\n");
                    int camCC = validCameras.Count;
                    for (int i = 0; i < camCC; ++i)
                    {
                        WriteCamera(gltf, validCameras[i]);
                        if (i + 1 < camCC)
                        {
                            gltf.Append(",\n");
                        }
                    }
                    gltf.Append("\t],\n");
                }
            }


            // Lights go in the root-level KHR_lights_punctual extension, whose "lights" array is
            // what the nodes' light indices refer to.
            if(mLights.Count > 0)
            {
                gltf.Append("\t\"extensions\": {\n");
                gltf.Append("\t\t\"KHR_lights_punctual\" : {\n");
                gltf.Append("\t\t\t\"lights\": [\n");
                for (int i = 0; i < mLights.Count; ++i)
                {
                    GltfLight l = mLights[i];
                    WriteLight(gltf, l);
                    if (i + 1 < mLights.Count)
                        gltf.Append(",\n");
                }
                gltf.Append("\n\t\t\t]\n");
                gltf.Append("\t\t}\n");
                gltf.Append("\t},\n");
            }


            // Written only when at least one animation exists; each animation refers to accessor
            // IDs and node IDs written in other sections.
            if (mAnimations.Count > 0)
            {
                gltf.Append("\t\t\t\"animations\": [\n\t\t\t\t");
                for (int i = 0, cnt = mAnimations.Count; i < cnt; ++i)
                {
                    WriteAnimation(gltf, mAnimations[i]);
                    if (i < cnt - 1)
                        gltf.Append(",\n");
                    else
                        gltf.Append("\n");
                }
                gltf.Append("],\n");
            }

            // print out the meshes
            gltf.Append("\t\"meshes\" : [\n");
            // Writing the meshes can add the default material through WritePrimitive, so this
            // section must stay ahead of the materials section.
            for (int i = 0, cnt = mMeshes.Count; i < cnt; ++i)
            {
                WriteMesh(gltf, mMeshes[i]);
                if (i < cnt - 1)
                    gltf.Append(",\n");
                else
                    gltf.Append("\n");
            }
            gltf.Append("\t],\n");

            // print out the accessors
            gltf.Append("\t\"accessors\" : [\n");
            for (int i = 0, cnt = mAccessors.Count; i < cnt; ++i)
            {
                WriteAccessor(gltf, mAccessors[i]);
                if (i < cnt - 1)
                    gltf.Append(",\n");
                else
                    gltf.Append("\n");
            }
            gltf.Append("\t],\n");

            // print out the materials
            gltf.Append("\t\"materials\": [\n");
            // mMaterials.Count is read again on every pass, so the loop also covers any default
            // material added while the meshes were written.
            for (int i = 0; i < mMaterials.Count; ++i)
            {
                WriteMaterial(gltf, mMaterials[i]);
                if (i < mMaterials.Count - 1)
                    gltf.Append(",\n");
                else
                    gltf.Append("\n");
            }
            gltf.Append("\t],\n");

            // print out the textures
            if (mTextures.Count > 0)
            {
                gltf.Append("\t\"textures\": [\n");
                for (int i = 0; i < mTextures.Count; ++i)
                {
                    WriteTexture(gltf, mTextures[i]);
                    if (i < mTextures.Count - 1)
                        gltf.Append(",\n");
                    else
                        gltf.Append("\n");
                }
                gltf.Append("\t],\n");
            }

            // print out the textures sources
            if (mTexturesSources.Count > 0)
            {
                // Each texture source becomes one entry in "images", and the textures' "source"
                // values index into this array.
                gltf.Append("\t\"images\": [\n");
                for (int i = 0; i < mTexturesSources.Count; ++i)
                {
                    WriteTextureSource(gltf, mTexturesSources[i]);
                    if (i < mTexturesSources.Count - 1)
                        gltf.Append(",\n");
                    else
                        gltf.Append("\n");
                }
                gltf.Append("\t],\n");
            }

            // print out the samplers
            if (mSamplers.Count > 0)
            {
                gltf.Append("\t\"samplers\": [\n");
                for (int i = 0; i < mSamplers.Count; ++i)
                {
                    WriteSampler(gltf, mSamplers[i]);
                    if (i < mSamplers.Count - 1)
                        gltf.Append(",\n");
                    else
                        gltf.Append("\n");
                }
                gltf.Append("\t],\n");
            }

            // print out the bufferViews
            gltf.Append("\t\"bufferViews\" : [\n");
            for (int i = 0; i < mBufferViews.Count; ++i)
            {
                WriteBufferView(gltf, mBufferViews[i]);
                if (i < mBufferViews.Count - 1)
                    gltf.Append(",\n");
                else
                    gltf.Append("\n");
            }
            gltf.Append("\t],\n");

            //print out the buffers
            gltf.Append("\t\"buffers\" : [\n");
            for (var i = 0; i < mBuffers.Count; ++i)
            {
                WriteBuffer(gltf, mBuffers[i]);
                if (i < mBuffers.Count - 1)
                    gltf.Append(",\n");
                else
                    gltf.Append("\n");
            }
            // buffers is the last section, so it has no trailing comma; Render appends the closing
            // brace right after it.
            gltf.Append("\t]\n");
        }

        /// <summary>
        /// Adds the name of every material extension and every texture extension to
        /// mUsedExtensions, and the HashSet keeps each name only once. mRequiredExtensions is not
        /// changed here.
        /// </summary>
        void CollectExtensions()
        {
            foreach (var kv in mMaterials)
            {
                var mat = kv.Value;
                if (mat.mExtensions.Count > 0)
                {
                    foreach (var ext in mat.mExtensions)
                    {
                        bool contains = false;
                        try { contains = mUsedExtensions.Contains(ext.mName); } catch { }
                        if (!contains)
                        {
                            mUsedExtensions.Add(ext.mName);
                        }
                    }
                }

                if (mat.mTextureExtensions.Count > 0)
                {
                    foreach (var kvPair in mat.mTextureExtensions)
                    {
                        bool contains = false;
                        try { contains = mUsedExtensions.Contains(kvPair.Value.mName); } catch { }

                        if (!contains)
                        {
                            mUsedExtensions.Add(kvPair.Value.mName);
                        }
                    }
                }
            }
        }

        // write all the files
        public void Render()
        {
            // Builds the whole JSON document in memory, starting with a 64 KiB buffer capacity,
            // then writes it as a GLB or a .gltf file. The result stays in the temporary folder
            // until FinalizeIntermediates moves it to the destination.
            StringBuilder gltf = new StringBuilder(65536);

            gltf.Append("{\n");
            gltf.Append("\t\"asset\": {\n");
            gltf.Append("\t\t\"generator\": \"VISUALIZEGLTF\",\n");
            gltf.Append("\t\t\"version\" : \"2.0\"\n");
            gltf.Append("\t},\n");

            // lets find out which extensions are used
            CollectExtensions();

            // For GLB output, the binary buffer is created before WriteAll, so anything
            // CreateBinaryBuffer records in this scene is included in the JSON written afterwards.
            GltfGLB glb = null;
            if (mWritingGLB)
            {
                glb = new GltfGLB(GetGLBAssetFilename());
                glb.CreateBinaryBuffer(this);
            }

            // glTF is JSON, so its numbers are written invariant whatever the current culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under a culture with a decimal comma, 0.5f would be appended as "0,5", which is
                // not a JSON number; the invariant culture gives "0.5". The finally block restores
                // the caller's culture even when writing throws.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                WriteAll(gltf);
            }
            catch (Exception err)
            {
                var m = err.Message;
                // The exception is rethrown unchanged with "throw;", which keeps its original
                // stack trace.
                throw;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // Closes the root object that was opened before the asset block.
            gltf.Append("}\n");

            if (mWritingGLB)
            {
                // The JSON chunk is written before the BIN chunk, which is the order the GLB
                // layout requires.
                glb.Open();
                glb.WriteJSONChunk(gltf.ToString());
                glb.WriteBINChunk();
                glb.Close();
            }
            else
            {
                // The .gltf text goes to the temporary path, which GetGltfAssetFilename also
                // records as an intermediate; this StreamWriter writes UTF-8 without a byte order
                // mark.
                var sw = new StreamWriter(GetGltfAssetFilename());
                sw.Write(gltf);
                sw.Flush();
                sw.Close();
            }
        }
    }
}
