/*
 * Keeps the renderer-side scene in step with a stream of named add, update and delete calls.
 * Meshes, lights, decals, cameras, groups and per-instance mesh copies share one name-keyed _items
 * table. Groups and instances also have their own tables, and materials, shaders, textures, shader
 * graphs and IES profiles live in their own collections. Name lookups tie these together:
 * instances point at items or at other instances, and groups hold instances. Decals and instances
 * fetch materials through their "material" attribute, creating empty materials that a later
 * AddMaterial fills in. The camera added or updated most recently receives options, shutter time
 * and bloom attributes, and UpdateScene switches which group is the active root.
 */
using System;
using System.Collections.Generic;

using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;

using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Maths;
using LANLETRA.ProRender.Framework.Logging;

using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Visualize.Extensions;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizScene : IDisposable
    {
        private const string CutoutOpacity = "cutout_opacity";
        /// <summary>
        /// When an attribute set carries this entry, it goes to the current camera instead of to an
        /// instance or material.
        /// </summary>
        private const string BloomFiltering = "iray_bloom_filtering";
        private const string PhysicalSkyShader = "physicalskyshader"; //Daldarix.NeuraySun Physical Sky
        /// <summary>
        /// When this option is present, it sets a pass-limit completion override on the renderer.
        /// </summary>
        private const string ProgressiveRenderingMaxSamples = "progressive_rendering_max_samples";
        /// <summary>
        /// Every named item, including mesh instances keyed by instance name plus mesh name.
        /// AddItem replaces an item when the name is already taken.
        /// </summary>
        private Dictionary<string, RprVizItem> _items;
        private Dictionary<string, RprVizGroup> _groups;
        /// <summary>
        /// Instances by name. GetInstance may create an entry on demand for any name found in
        /// _items.
        /// </summary>
        private Dictionary<string, RprVizInstance> _instances;
        private RprVizMaterials _materials;
        private RprVizShaders _shaders;
        private RprVizTextures _textures;
        private RprVizLights _lights;
        private RprVizDecals _decals;
        /// <summary>
        /// The active root group. UpdateScene deactivates the previous one when it changes.
        /// </summary>
        private RprVizGroup _rootGroup;
        private RprVizShaderGraphs _shaderGraphs;
        private RprVizIesProfiles _iesProfiles;
        private RprVizBackground _background;
        private RprVizFloor _floor;
        private RprVizCuttingPlanes _cuttingPlanes;
        /// <summary>
        /// The camera added or updated most recently.
        /// </summary>
        private RprVizCamera _currentCamera;

        private RprVizContext Context { get; }
        private RprRenderer Renderer { get { return Context.Renderer; } }
        private RprVizImages Images { get { return Context.Images; } }
        private Framework.Events.IEventAggregator Events { get { return Context.Events; } }

        public RprVizScene(RprVizContext context)
        {
            this.Context = context;
            _items = new Dictionary<string, RprVizItem>();
            _groups = new Dictionary<string, RprVizGroup>();
            _instances = new Dictionary<string, RprVizInstance>();
            _materials = new RprVizMaterials();
            _shaders = new RprVizShaders();
            _textures = new RprVizTextures();
            _lights = new RprVizLights(context.Events);
            _decals = new RprVizDecals(context.Events);
            _shaderGraphs = new RprVizShaderGraphs();
            _iesProfiles = new RprVizIesProfiles();
            _background = new RprVizBackground(this.Images, context.Events);
            _floor = new RprVizFloor(context.Events);
            _cuttingPlanes = new RprVizCuttingPlanes(context.Events);
        }

        public void Dispose()
        {
            // Only lights, decals and the background are disposed here.
            _lights.Dispose();
            _decals.Dispose();
            _background.Dispose();
        }

        public void AddScene(string name, Scene scene)
        {
            // Adding a scene and updating one are the same operation.
            UpdateScene(name, scene);
        }

        public void UpdateScene(string name, Scene scene)
        {
            // A scene without a root group leaves the current root untouched.
            if (scene.RootGroup == null)
            {
                return;
            }
            RprVizGroup previousRootGroup = _rootGroup;
            // An unknown group name yields null, which still replaces _rootGroup and deactivates
            // the previous root.
            _rootGroup = GetGroup(scene.RootGroup);

            if (previousRootGroup != null && previousRootGroup != _rootGroup)
            {
                previousRootGroup.SetStatus(false, false);
            }

            if (_rootGroup != null)
            {
                _rootGroup.SetStatus(true, true);
            }
        }

        public void Delete(string name)
        {
            // Names are tried in order: item, then instance, then image, stopping at the first
            // match.
            RprVizItem item = GetItem(name);
            if (item != null)
            {
                // If the item refuses deletion, it stays in both tables, and the instance and
                // image lookups are still skipped.
                if (item.Delete())
                {
                    _items.Remove(name);
                    _groups.Remove(name);
                }
                return;
            }

            RprVizInstance instance = GetInstance(name, false);
            if (instance != null)
            {
                // The instance is removed from the table before its Delete is called.
                _instances.Remove(name);
                instance.Delete();
                return;
            }

            Images.RemoveImage(name);
        }

        public void AddImage(string name, Daldarix.Common.Interfaces.Raytrace.Data.Image image)
        {
            Images.AddImage(name, image);
        }

        public void AddTexture(string name, Daldarix.Common.Interfaces.Raytrace.Data.Texture texture)
        {
            _textures.Add(new RprVizTexture(name, texture.Image, this.Events));
        }

        public void AddMaterial(string name, Daldarix.Common.Interfaces.Raytrace.Data.Material material)
        {
            // Updates an existing material in place, including an empty one created by
            // GetMaterial, so objects that already hold it see the update.
            RprVizMaterial m = _materials.Get(name);
            if (m != null)
            {
                m.Update(material);
            }
            else
            {
                _materials.AddMaterial(new RprVizMaterial(name, material, Images, this.Events));
            }
        }

        public void UpdateMaterial(string name, Daldarix.Common.Interfaces.Raytrace.Data.Material material)
        {
            AddMaterial(name, material);
        }

        public void AddDecal(string name, Daldarix.Common.Interfaces.Raytrace.Data.Decal decal)
        {
            // The decal is registered in _decals and _items before its material is assigned.
            RprVizDecal d = new RprVizDecal(name, decal, _shaders, _materials, this.Events);
            _decals.AddDecal(d);
            AddItem(d);
            // Resolves the decal's "material" attribute and creates an empty material if that name
            // isn't defined yet.
            RprVizMaterial m = GetMaterial(decal);
            d.SetMaterial(m);
        }

        public void UpdateDecal(string name, Daldarix.Common.Interfaces.Raytrace.Data.Decal decal)
        {
            // Names that don't belong to a decal are ignored.
            RprVizDecal d = GetItem(name) as RprVizDecal;
            if (d == null)
            {
                return;
            }
            RprVizMaterial m = GetMaterial(decal);
            d.SetMaterial(m);
            d.Update(decal);
        }

        public void AddLight(string name, Daldarix.Common.Interfaces.Raytrace.Data.Light light)
        {
            RprVizLight l = new RprVizLight(name, light, _shaderGraphs, _iesProfiles, Events);
            _lights.AddLight(l);
            AddItem(l);
        }

        public void UpdateLight(string name, Daldarix.Common.Interfaces.Raytrace.Data.Light light)
        {
            RprVizLight l = GetItem(name) as RprVizLight;
            if (l != null)
            {
                l.Update(light);
            }
        }

        public void AddCamera(string name, Daldarix.Common.Interfaces.Raytrace.Data.Camera camera)
        {
            RprVizCamera c = new RprVizCamera(name, camera, Events);
            // AddItem replaces any item with the same name, and the new camera becomes the current
            // one.
            AddItem(c);
            _currentCamera = c;
        }

        public void UpdateCamera(string name, Daldarix.Common.Interfaces.Raytrace.Data.Camera camera)
        {
            RprVizCamera c = GetItem(name) as RprVizCamera;
            if (c != null)
            {
                c.Update(camera);
                _currentCamera = c;
            }
        }

        public void SetCameraShutterTime(string optionsName, float time)
        {
            // optionsName isn't used. The shutter time goes to the current camera and is dropped
            // if there is none.
            if (_currentCamera != null)
            {
                _currentCamera.SetExposure(time);
            }
        }

        public void AddTriangleMesh(string name, TriangleMesh mesh)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"{nameof(name)} is null or empty.", nameof(name));
            }
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh), "mesh is null.");
            }
            RprVizMesh m = new RprVizMesh(name, mesh, Renderer, Events);
            AddItem(m);
        }

        public void UpdateTriangleMesh(string name, TriangleMesh mesh)
        {
            if (GetItem(name) is RprVizMesh m)
            {
                m.UpdateBaseMesh(mesh);
            }
        }

        public void RemoveTriangleMesh(string name)
        {
            RprVizMesh m = GetItem(name) as RprVizMesh;
            if (m == null)
            {
                return;
            }
            // Only the mesh's own entry is removed. Per-instance copies keyed by instance name
            // plus mesh name stay in _items.
            if (m.Delete())
            {
                _items.Remove(name);
            }
        }

        public void AddGroup(string name, Group group)
        {
            RprVizGroup g = new RprVizGroup(name, group, this.Events);
            // Dictionary.Add throws ArgumentException if the group name is already present, before
            // AddItem runs.
            _groups.Add(name, g);
            AddItem(g);
            // Attached names become instances through GetInstance, which creates one for any name
            // that is an item. Names that match neither an instance nor an item are skipped.
            g.SetInstances(GetInstances(group.Attached), true);
        }

        public void UpdateGroup(string name, Group group)
        {
            RprVizGroup g = GetGroup(name);
            if (g != null)
            {
                g.SetInstances(GetInstances(group.Attached), true);
            }
        }

        // Instance

        public void AddInstance(string name, Daldarix.Common.Interfaces.Raytrace.Data.Instance instance)
        {
            // A mesh target gets its own RprVizMeshInstance, while other items are used directly.
            RprVizItem item = GetInstanceItem(name, instance.Attached);
            // Covers an instance that references another instance. This lookup can create an
            // instance under the attached name if that name is an item.
            RprVizInstance maskInstance = GetInstance(instance.Attached, true);
            RprVizMaterial m = GetMaterial(instance);

            RprVizInstance i = null;
            // An item found directly takes precedence over the referenced instance. If neither
            // exists, no instance is made.
            if (item != null)
            {
                i = new RprVizInstance(name, item, m);
            }
            else if (maskInstance != null)
            {
                i = new RprVizInstance(name, maskInstance, m);
            }

            // If an instance with this name already exists, it is kept, and the new one is neither
            // stored nor given attributes.
            if (i != null && !_instances.ContainsKey(name))
            {
                i.SetAttributes(instance);
                _instances.Add(name, i);
            }
        }

        public void UpdateInstance(string name, Daldarix.Common.Interfaces.Raytrace.Data.Instance instance)
        {
            // create is true, so an unknown name that matches an item gets an instance before the
            // update.
            RprVizInstance i = GetInstance(name, true);
            if (i == null)
            {
                return;
            }
            RprVizItem item = GetInstanceItem(name, instance.Attached);
            // As in AddInstance, an instance that references another instance places that
            // instance's item.
            i.SetItem(item ?? GetInstance(instance.Attached, false)?.Item);
            RprVizMaterial m = GetMaterial(instance);
            i.SetMaterial(m);
        }

        public void AddInstanceToGroup(string instanceName, string groupName)
        {
            // Unlike GetInstance, this never creates instances, so both names must already exist.
            if (!_instances.TryGetValue(instanceName, out RprVizInstance instance))
            {
                Log.DetailedDebug($"AddInstanceToGroup - Unable to find instance {instanceName}");
                return;
            }
            if (!_groups.TryGetValue(groupName, out RprVizGroup group))
            {
                Log.DetailedDebug($"AddInstanceToGroup - Unable to find group {groupName}");
                return;
            }

            group.AddInstance(instance);

        }

        public void RemoveInstanceFromGroup(string instanceName, string groupName)
        {
            if (!_instances.TryGetValue(instanceName, out RprVizInstance instance))
            {
                Log.DetailedDebug($"AddInstanceToGroup - Unable to find instance {instanceName}");
                return;
            }
            if (!_groups.TryGetValue(groupName, out RprVizGroup group))
            {
                Log.DetailedDebug($"AddInstanceToGroup - Unable to find group {groupName}");
                return;
            }

            group.RemoveInstance(instance);
        }

        public void UpdateOptions(string name, Daldarix.Common.Interfaces.Raytrace.Data.Options options)
        {
            // Options go to the background, floor, cutting planes, current camera and render
            // completion, in that order.
            _background.Update(options);
            _floor.Update(options);
            _cuttingPlanes.Update(options);

            if (_currentCamera != null)
            {
                _currentCamera.Update(options);
            }

            UpdateCompletion(options);
        }

        public void UpdateAttributes(string instanceName, Daldarix.Common.Interfaces.Raytrace.Data.AttributeSet attributes)
        {
            // When the set carries bloom filtering and a camera exists, the whole set goes to the
            // camera and nowhere else.
            if (attributes.HasEntry(BloomFiltering) && _currentCamera != null)
            {
                _currentCamera.SetAttributes(attributes);
                return;
            }
            // Otherwise the name is tried as an instance, which is created on demand if the name
            // is an item.
            RprVizInstance instance = GetInstance(instanceName);
            if (instance != null)
            {
                instance.SetAttributes(attributes);
                return;
            }
            // A material is created here only when the attributes carry a cutout opacity: the
            // cutout flag is passed where GetMaterial expects its "create" argument.
            bool cutout = attributes.HasEntry(CutoutOpacity);
            RprVizMaterial material = GetMaterial(instanceName, cutout);
            if (material != null)
            {
                material.SetAttributes(attributes);
                return;
            }
        }

        public void DeleteAttribute(string instanceName, string attributeName)
        {
            // May create the instance if the name is an item.
            RprVizInstance instance = GetInstance(instanceName);
            if (instance == null)
            {
                return;
            }
            instance.DeleteAttribute(attributeName);
        }

        public void AddShader(string name, Daldarix.Common.Interfaces.Raytrace.Data.Function function)
        {
            // Names that start with the physical sky prefix also update the background's sun and
            // sky.
            if (name.StartsWith(PhysicalSkyShader))
            {
                _background.UpdateSunSky(function);
            }

            // An existing shader is updated in place. Update doesn't touch LinkedShaders, so links
            // made by AddShaderConnection are kept.
            if (_shaders.Has(name))
            {
                UpdateShader(name, function);
            }
            else
            {
                _shaders.Add(new RprVizShader(name, function, _textures, this.Events));
            }
        }

        public void UpdateShader(string name, Daldarix.Common.Interfaces.Raytrace.Data.Function function)
        {
            // Unknown names are ignored, and for a sky shader the background update is then
            // skipped as well.
            RprVizShader shader = _shaders.Get(name);
            if (shader == null)
                return;

            if (name.StartsWith(PhysicalSkyShader))
            {
                _background.UpdateSunSky(function);
            }

            shader.Update(function);
        }

        public void AddShaderGraph(string name, Daldarix.Common.Interfaces.Raytrace.Data.ShaderGraph shaderGraph)
        {
            if (_shaderGraphs.Has(name))
            {
                _shaderGraphs.Update(name, shaderGraph);

            }
            else
            {
                _shaderGraphs.Add(name, shaderGraph);
            }
        }

        public void UpdateShaderGraph(string name, Daldarix.Common.Interfaces.Raytrace.Data.ShaderGraph shaderGraph)
        {
            _shaderGraphs.Update(name, shaderGraph);
        }

        public void SetInstanceTransform(string instanceName, InstanceTransform instanceTransform)
        {
            RprVizInstance instance = GetInstance(instanceName);
            if (instance == null)
            {
                return;
            }
            // The base transform is always set first, and motion data is then built from the same
            // input.
            instance.SetTransform(instanceTransform.Transform);

            // With exactly two SRT samples, the motion data uses both motion transforms and
            // SrtData[11]. Otherwise it is static and built from the single transform.
            MotionData motionData = instanceTransform.SrtCount == 2 ?
                new MotionData((float)instanceTransform.SrtData[11], Matrix.FromViz(instanceTransform.MotionTransforms[0]), Matrix.FromViz(instanceTransform.MotionTransforms[1]), null) :
                new MotionData(Matrix.FromViz(instanceTransform.Transform));
            // Clamp transforms are set only in the two-sample case.
            if (instanceTransform.SrtCount == 2)
                motionData.SetClampTransforms(instanceTransform.MotionTransforms, instanceTransform.SrtCount);
            instance.SetMotion(motionData);
        }

        public void AddLightProfile(string name, string shaderName, string profilePath)
        {
            // A new profile object is built on every call, and it either replaces the entry under
            // this name or is added.
            RprVizIesProfile light = new RprVizIesProfile(name, shaderName, profilePath);
            if (_iesProfiles.Has(name))
            {
                _iesProfiles.Update(light);
            }
            else
            {
                _iesProfiles.Add(light);
            }
        }

        // Methods

        private void UpdateCompletion(Options options)
        {
            // Without the option this method sets nothing.
            if (options.HasEntry(ProgressiveRenderingMaxSamples))
            {
                CompletionData completion = new CompletionData();
                completion.Type = CompletionType.PassLimit;
                completion.PassLimit.LimitCount = (uint)options.GetInt(ProgressiveRenderingMaxSamples);

                Renderer.SetCompletionOverride(completion);
            }
        }

        private RprVizInstance GetInstance(string name, bool create = true)
        {
            RprVizInstance instance = null;
            // Creates an instance only when the lookup fails and create is true. Example: "box"
            // missing from _instances but present in _items gives a new instance without a
            // material, stored under "box".
            if (!_instances.TryGetValue(name, out instance) & create)
            {
                RprVizItem item = null;
                if (_items.TryGetValue(name, out item))
                {
                    instance = new RprVizInstance(name, item, null);
                    _instances.Add(name, instance);
                }
            }
            return instance;
        }

        private List<RprVizInstance> GetInstances(List<string> names)
        {
            List<RprVizInstance> instances = new List<RprVizInstance>();
            foreach (string name in names)
            {
                // May create an instance for a name that is an item.
                RprVizInstance instance = GetInstance(name);
                if (instance != null)
                {
                    instances.Add(instance);
                }
            }
            return instances;
        }

        private RprVizItem GetInstanceItem(string instanceName, string itemName)
        {
            RprVizItem item = GetItem(itemName);
            if (item is RprVizMesh m)
            {
                // Multiple instances share the same mesh.
                // So we must attach each instance to a different mesh.
                string key = instanceName + itemName;

                // Instance "a" of mesh "box" uses the key "abox", so repeated calls for the same
                // pair return the same copy.
                if (_items.TryGetValue(key, out item))
                {
                    return item;
                }
                item = new RprVizMeshInstance(key, m, Renderer, _decals, _instances, this.Events);
                _items.Add(key, item);
            }

            // Non-mesh items come back unchanged, and an unknown name returns null.
            return item;
        }

        private RprVizGroup GetGroup(string name)
        {
            RprVizGroup group = null;
            if (!_groups.TryGetValue(name, out group))
            {
                Log.DetailedDebug($"GetGroup - Unable to find group {name}");
                return null;
            }
            return group;
        }

        private RprVizMaterial GetMaterial(AttributeSet attributes)
        {
            string name = attributes.GetString("material");
            return GetMaterial(name);
        }

        private RprVizMaterial GetMaterial(string name, bool create = true)
        {
            // A missing or empty name never creates a material.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            RprVizMaterial material = _materials.Get(name);
            // Creates an empty named material when none exists and create is true. A later
            // AddMaterial under that name fills it in.
            if (material == null & create)
            {
                material = new RprVizMaterial(name, Images, this.Events);
                _materials.AddMaterial(material);
            }
            return material;
        }

        private void AddItem(RprVizItem item)
        {
            // The replaced item is only removed from the table; it is not deleted or disposed.
            if (_items.ContainsKey(item.Name))
            {
                Log.Warning($"Replacing existing item with {item.Name}");
                _items.Remove(item.Name);
            }
            _items.Add(item.Name, item);
        }

        private RprVizItem GetItem(string name)
        {
            RprVizItem item = null;
            if (!_items.TryGetValue(name, out item))
            {
                Log.DetailedDebug($"GetItem - Unable to find item {name}");
                return null;
            }
            return item;
        }

        public void AddProjector(string projectorName, string instanceName, string coordinateTransformShaderName)
        {
            RprVizInstance projectorInstance = GetInstance(instanceName);
            if (projectorInstance != null)
            {
                // Looks up or creates the per-instance mesh copy keyed by instance name plus item
                // name. Non-mesh items get no projector.
                if (GetInstanceItem(instanceName, projectorInstance.ItemName) is RprVizMeshInstance meshInstance)
                {
                    RprVizShader shader = _shaders.Get(coordinateTransformShaderName);
                    // The shader is null if the name is unknown, and it is passed on as it is.
                    meshInstance.SetProjectorShader(shader);
                }
            }
        }

        public void AddShaderConnection(string functionName, string targetFunction, string parameterLinked, string resultParameter)
        {
            RprVizShader target = _shaders.Get(targetFunction);
            RprVizShader subShader = _shaders.Get(functionName);

            // A link needs a known sub-shader and a non-empty parameter name. An unknown target is
            // skipped by the null-conditional call.
            if (subShader != null && !string.IsNullOrEmpty(parameterLinked))
            {
                target?.ConnectShader(subShader, parameterLinked, resultParameter);
            }
        }
    }
}
