/*
 * Process-wide exporter settings stored as static properties, so a value set by any caller stays
 * in effect for every later export in the same process until it is changed again.
 */
namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// The properties have no locking, so exports running at the same time share them and see each
    /// other's changes.
    /// </summary>
    public static class GltfOptions
    {
        public static bool mForceBaking { get; set; }
        public static bool mForceDoubleSided { get; set; } //forces double sided materials

        public static bool mDontExportInvisibleNodes { get; set; } //does not export invisible nodes
        public static bool mBuildClearcoat { get; set; }
        public static bool mBuildDoubleTransparency { get; set; }

        public static int mLimitTextures { get; set; }
        public static int mTextureFingerprintCoverage { get; set; }

        public static bool mSuppressDegenerateTriangles { get; set; }

        public static bool mDetectDuplicateMeshes { get; set; } //turn duplicate mesh detection on/off

        public static bool mCollapseAnimations { get; set; }

        public static bool mUseDraco { get; set; }

        /// <summary>
        /// Runs once before the first access. Duplicate mesh detection and forced baking start off,
        /// while Draco, double-sided materials and hiding invisible nodes start on.
        /// </summary>
        static GltfOptions()
        {
            mForceBaking = false;
            mForceDoubleSided = true;

            mDontExportInvisibleNodes = true;
            mBuildClearcoat = true;
            mBuildDoubleTransparency = true;

            mLimitTextures = 1024;
            mTextureFingerprintCoverage = 30;

            mSuppressDegenerateTriangles = false;

            mDetectDuplicateMeshes = false;

            mCollapseAnimations = true;

            mUseDraco = true;
        }
    }
}
