// Stand-in for the scene database of the renderers behind IRendererApi (Stellar, ProRender), which are not rebuilt: it keeps what transactions declare, by name.
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.RendererApis.Scene
{
    /// <summary>
    /// The declared objects of one renderer context: scenes, groups, meshes, images, textures, instances, options,
    /// decals, cameras, lights, shaders, shader graphs and materials, each under its name.
    /// </summary>
    public class SceneStore
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();
        private readonly Dictionary<string, InstanceTransform> transforms = new Dictionary<string, InstanceTransform>();
        private readonly Dictionary<string, Color4F> backplateColors = new Dictionary<string, Color4F>();

        public object SyncRoot { get; } = new object();

        public IDictionary<string, InstanceTransform> Transforms => transforms;

        public IDictionary<string, Color4F> BackplateColors => backplateColors;

        public T Get<T>(string name) where T : class
        {
            object value;
            return name != null && objects.TryGetValue(name, out value) ? value as T : null;
        }

        /// <summary>
        /// The names and objects of one kind, e.g. all declared TriangleMesh objects.
        /// </summary>
        public IDictionary<string, T> All<T>() where T : class
        {
            return objects.Where(o => o.Value is T).ToDictionary(o => o.Key, o => (T)o.Value);
        }

        public void Declare(string name, object value)
        {
            objects[name] = value;
        }

        /// <summary>
        /// A modified attribute set keeps the attributes it was declared with and takes the new ones over them.
        /// </summary>
        public void Modify(string name, object value)
        {
            var old = Get<AttributeSet>(name);
            var set = value as AttributeSet;
            if (old != null && set != null && !ReferenceEquals(old, set))
            {
                foreach (var entry in old.Attributes.Where(e => !set.Attributes.ContainsKey(e.Key)).ToList())
                {
                    set.Attributes[entry.Key] = entry.Value;
                }
            }

            objects[name] = value;
        }

        public void ModifyAttributes(string name, AttributeSet attributes)
        {
            var set = Get<AttributeSet>(name);
            if (set == null)
            {
                objects[name] = set = new AttributeSet();
            }

            foreach (var entry in attributes.Attributes)
            {
                set.Attributes[entry.Key] = entry.Value;
            }
        }

        public void DeleteAttribute(string name, string attribute)
        {
            Get<AttributeSet>(name)?.Attributes.Remove(attribute);
        }

        public void Delete(string name)
        {
            objects.Remove(name);
            transforms.Remove(name);
            backplateColors.Remove(name);
        }

        /// <summary>
        /// The colour the renderer fills a frame of the scene with: the options' "iray_background_color", else the
        /// backplate colour of the scene's camera, else black.
        /// </summary>
        public Color4F BackgroundColor(string sceneName)
        {
            var scene = Get<Common.Interfaces.Raytrace.Data.Scene>(sceneName);
            AttributeEntry entry;
            var options = scene == null ? null : Get<AttributeSet>(scene.Options);
            if (options != null && options.Attributes.TryGetValue("iray_background_color", out entry))
            {
                if (entry.Value is Color4F)
                {
                    return (Color4F)entry.Value;
                }

                if (entry.Value is Color3F)
                {
                    return new Color4F((Color3F)entry.Value, 1f);
                }
            }

            Color4F color;
            var camera = scene == null ? null : Get<Instance>(scene.CameraInstance)?.Attached ?? scene.CameraInstance;
            // A negative backplate colour is the one that clears it.
            return camera != null && backplateColors.TryGetValue(camera, out color) && color.r >= 0 ? color : Color4F.Black;
        }
    }
}
