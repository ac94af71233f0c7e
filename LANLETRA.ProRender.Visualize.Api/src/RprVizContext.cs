/*
 * Owns one render session: its event aggregator, scene settings, renderer and scene, all of which
 * communicate through that single aggregator. The constructor fills SceneData and the frame buffer
 * list, sets the GPU device flags in Config, and only then creates the renderer and scene, because
 * renderer initialization receives both SceneData and Config. Ids starting with the thumbnail
 * prefix get lighter settings and fewer buffers. Reset terminates and drops the renderer and
 * scene; the Renderer and Scene properties rebuild them on the next access.
 */
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Framework.Config;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizContext : IDisposable
    {
        /// <summary>
        /// Ids beginning with this prefix select thumbnail settings throughout the context.
        /// </summary>
        string ThumbnailSceneIdPrefix = "thumbnail_scene";

        RprRenderer _renderer;
        RprVizScene _scene;
        public SceneData SceneData { get; set; }

        /// <summary>
        /// Created lazily, which recreates the renderer after Reset has cleared it.
        /// </summary>
        public RprRenderer Renderer
        {
            get
            {
                if (_renderer == null)
                {
                    CreateRenderer();
                }

                return _renderer;
            }
        }

        public RprVizScene Scene
        {
            get
            {
                if (_scene == null)
                {
                    CreateScene();
                }

                return _scene;
            }
        }

        public string Id { get; private set; }
        public IConfig Config { get; private set; }
        public IEventAggregator Events { get; private set; }
        public RprVizImages Images { get; private set; }

        public bool IsRenderingThumbnail
        {
            get
            {
                return Id.StartsWith(ThumbnailSceneIdPrefix);
            }
        }

        public RprVizContext(string id, IConfig config, Configuration visualizeConfig, RprVizImages images)
        {
            Id = id;
            Config = config;
            Images = images;
            Events = new EventAggregator();

            SceneData = new SceneData();
            // Thumbnails get no floor shadow, 4 ray bounces and a minimum roughness of 0.01; other
            // scenes get shadow 1, 15 bounces and roughness 0.
            SceneData.Floor.ShadowIntensity = IsRenderingThumbnail ? 0 : 1;
            SceneData.Floor.ReflectionIntensity = 0;
            SceneData.PostProcess.GammaCorrection.DisplayGamma = 2.2;
            SceneData.Filters.Denoiser.State = DenoiserType.Disabled;
            SceneData.Quality.MaxRayBounces = (uint)(IsRenderingThumbnail ? 4 : 15);
            SceneData.Render.MinMaterialRoughness = IsRenderingThumbnail ? 0.01f : 0f;

            // Must run before CreateRenderer, since Initialize receives SceneData and Config.
            CreateFrameBuffers();
            UpdateConfig(visualizeConfig);
            CreateRenderer();
            CreateScene();
        }

        public void Dispose()
        {
            Scene.Dispose();
        }

        public void Reset()
        {
            // Passes 20000 to Terminate, then clears both references so the next property access
            // builds a new renderer and scene.
            _renderer.Terminate(20000);

            _renderer = null;
            _scene = null;
        }
        
        void UpdateConfig(Configuration visualizeConfig)
        {
            // ORs together the ids of the enabled devices; enabled ids 1 and 4 give 5, and none
            // enabled gives 0.
            uint deviceFlags = 0;

            foreach (var device in visualizeConfig.GpuDevices)
            {
                if (device.IsEnabled)
                {
                    deviceFlags |= device.Id;
                }
            }

            Config.Renderer.DeviceFlags = deviceFlags;
        }

        void CreateRenderer()
        {
            _renderer = new RprRenderer(Events);
            _renderer.Initialize(SceneData, Config);
            _renderer.SetInteractiveMode(RprInteractiveController.Mode.Managed);
            _renderer.Systems.Cameras.SetActiveCameraType(Engine.Cameras.CameraType.ThinLens);
            _renderer.AddRenderSync();
            _renderer.SetRenderWaitTimeout(-1);

            // Published after Initialize on the same aggregator the renderer was built with,
            // setting a 200 by 200 floor.
            var floorData = new FloorData();
            floorData.Width = 200;
            floorData.Depth = 200;
            Events.Publish(new FloorDataChanged(floorData));
        }

        void CreateFrameBuffers()
        {
            var frameBuffers = SceneData.FrameBuffers;

            // Thumbnails get only the colour and visual buffers; other scenes also get the AOV
            // buffers below.
            if (IsRenderingThumbnail)
            {
                frameBuffers.Add(new FrameBufferData(FrameBufferType.Color, true, false));
                frameBuffers.Add(new FrameBufferData(FrameBufferType.Visual, true, true));
                return;
            }
            
            frameBuffers.Add(new FrameBufferData(FrameBufferType.Color, true, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.Visual, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.Ao, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.CustomAov, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.MeshId, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.Normal, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.Position, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.Material, false, true));
            frameBuffers.Add(new FrameBufferData(FrameBufferType.GeometricNormal, false, true));
        }

        void CreateScene()
        {
            _scene = new RprVizScene(this);
        }
    }
}
