/*
 * Finds the first IHdrEditor in PlugInStore on demand and keeps it in static fields, remembering a
 * failed lookup so the store is not searched again. CanCreateHdrEditor and CreateHdrEditor share
 * this state, and either can trigger the lookup.
 */
namespace Daldarix.Common.PlugIns
{
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Interfaces;
    public static class HDREditorPluginLoader
    {
        private static bool hdrUnavailable;

        private static IHdrEditor hdrEditor;

        private static readonly ILog log = LogManager.GetLogger();

        public static bool CanCreateHdrEditor
        {
            get
            {
                // Reading this property can run the lookup, which caches the plugin as a side
                // effect.
                return HDREditorPluginLoader.hdrEditor != null || (!HDREditorPluginLoader.hdrUnavailable && HDREditorPluginLoader.CreateHdrEditor() != null);
            }
        }

        public static bool IsHdrEditorActive
        {
            get
            {
                // Never triggers loading; reports false until a plugin has been cached.
                return HDREditorPluginLoader.hdrEditor != null && HDREditorPluginLoader.hdrEditor.ActiveInstance != null;
            }
        }

        public static IHdrEditor CreateHdrEditor()
        {
            // Later calls get a fresh NewInstance(), while the first successful call returns the
            // cached plugin object itself.
            if (HDREditorPluginLoader.hdrEditor != null)
            {
                return HDREditorPluginLoader.hdrEditor.NewInstance();
            }
            if (!HDREditorPluginLoader.hdrUnavailable)
            {
                HDREditorPluginLoader.hdrEditor = PlugInStore.GetFirst<IHdrEditor>();
                if (HDREditorPluginLoader.hdrEditor == null)
                {
                    // Once set, later calls skip PlugInStore and return null.
                    HDREditorPluginLoader.hdrUnavailable = true;
                }
            }
            return HDREditorPluginLoader.hdrEditor;
        }
    }
}
