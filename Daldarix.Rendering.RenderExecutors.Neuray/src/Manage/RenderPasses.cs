/*
 * Renders one output image per flag set in a RenderPassesOptions value, each showing one aspect of
 * the scene such as gloss, shadow, occlusion, depth or object labels. For each selected flag,
 * Render finds the matching Pass entry and runs its setup delegate inside a composite undo
 * command; the delegate rewrites materials, background, lights or camera. Render then adjusts the
 * render definition and frame renderer target for that pass and calls the caller's save delegate
 * with a suffixed filename. Afterwards it restores the render settings and undoes the setup. The
 * pass table, the 2×2 white image and the background proxy image captured at construction are
 * shared by every pass.
 */
using System;
using System.Linq;
using System.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Image;
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Render;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
    /// <summary>
    /// Holds no per-render state beyond the fields set in the constructor, so one instance can run
    /// several Render calls that share the same pass table and captured proxy image.
    /// </summary>
    public class RenderPasses
    {
        #region Constructor

        /// <summary>
        /// Captures the background texture's proxy image at construction time, so later calls to
        /// Render restore this value rather than whatever the texture holds when Render runs.
        /// </summary>
        public RenderPasses(IDataProvider dataProvider,
            IUndoRedoManager changer,
            IProjectCurrents projectCurrents,
            IRenderDefinitionProvider renderDefinitionProvider,
            FrameRenderer frameRenderer,
            ITransactor transactor,
            ISceneSetupNamesSource sceneSetupNamesSource,
            IRenderOutputComposer renderOutputComposer)
        {
            this.dataProvider = dataProvider;
            this.frameRenderer = frameRenderer;
            this.transactor = transactor;
            this.sceneSetupNamesSource = sceneSetupNamesSource;
            this.renderOutputComposer = renderOutputComposer;
            this.renderDefinitionProvider = renderDefinitionProvider;
            this.projectCurrents = projectCurrents;
            this.changer = changer;

            // Each entry pairs a filename suffix with the setup delegate and the flag that selects
            // it; Beauty has an empty suffix, so its file keeps the caller's name, and Depth
            // reuses the Object setup, differing only in the target prepared by Render.
            passes =
                new[]
                {
                    new Pass("", RenderBeautyPass, RenderPassesOptions.Beauty),
                    new Pass("_Gloss", RenderGlossPass, RenderPassesOptions.Gloss),
                    new Pass("_Specular", RenderSpecularPass, RenderPassesOptions.Specular),
                    new Pass("_BlackPaint", RenderBlackPaintPass, RenderPassesOptions.BlackPaint),
                    new Pass("_Roughness", RenderRoughnessPass, RenderPassesOptions.Roughness),
                    new Pass("_Incandescence", RenderIncandescencePass, RenderPassesOptions.Incandescence),
                    new Pass("_AmbientOcclusion", RenderAmbientOcclusionPass, RenderPassesOptions.AmbientOcclusion),
                    new Pass("_FloorShadow", RenderGroundShadowPass, RenderPassesOptions.GroundShadow),
                    new Pass("_GlobalIllumination", RenderGlobalIlluminationPass,  RenderPassesOptions.GlobalIllumination),
                    new Pass("_Object", RenderObjectPass,  RenderPassesOptions.Object),
                    new Pass("_Depth", RenderObjectPass,  RenderPassesOptions.Depth),
                    new Pass("_Clown", RenderClownPass,  RenderPassesOptions.Clown)
                };

            // A 2×2 ARGB8 buffer needs 2 × 2 × 4 = 16 bytes, which is why PixelData is sized 16
            // before every pixel is set to white.
            whiteImage = new Daldarix.Exchange.Imaging.Types.Image()
            {
                PrimaryImageBuffer = new ImageBuffer()
                {
                    Format = ImageBufferFormat.ARGB8,
                    Width = 2,
                    Height = 2,
                    PixelData = new byte[16]
                }
            };
            whiteImage.PrimaryImageBuffer.SetPixel(0, 0, Color4F.White);
            whiteImage.PrimaryImageBuffer.SetPixel(1, 0, Color4F.White);
            whiteImage.PrimaryImageBuffer.SetPixel(0, 1, Color4F.White);
            whiteImage.PrimaryImageBuffer.SetPixel(1, 1, Color4F.White);

            // Null-conditional access means a missing background or a background without a texture
            // both leave originalProxyImage null.
            if (projectCurrents.CurrentBackground?.Texture != null)
            {
                originalProxyImage = projectCurrents.CurrentBackground.Texture.ProxyImage;
            }
            else
            {
                originalProxyImage = null;
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// The save callback receives the per-pass filename, a running pass index and the total
        /// count, and returns false to stop the remaining passes.
        /// </summary>
        public delegate bool RenderSave(string filename, int passIndex, int numPasses);

        /// <summary>
        /// Runs the selected passes in turn and returns false as soon as one save callback fails,
        /// otherwise true.
        /// </summary>
        public bool Render(string filename, int passIndex, int numPasses, RenderPassesOptions passOptions, RenderSave renderAndSaveImage)
        {
            // With no flags set, nothing is rendered and the call counts as a success.
            if (passOptions == RenderPassesOptions.None)
            {
                return true;
            }

            // Enum.GetValues returns the members in ascending value order, so passes run in flag
            // order rather than in the order of the passes table.
            var passesToRender = Enum.GetValues(typeof(RenderPassesOptions)).Cast<RenderPassesOptions>().Where(x => x != RenderPassesOptions.None && ((passOptions & x) == x)).ToList();

            for (int i = 0; i < passesToRender.Count; ++i)
            {
                var option = passesToRender.ElementAt(i);
                // First throws InvalidOperationException if a selected flag has no matching Pass
                // entry.
                var passToUse = passes.First(x => x.RenderPassOption == option);

                // Inserts the pass suffix before the extension; for example "C:\out\car.png" with
                // Gloss becomes "C:\out\car_Gloss.png", and Beauty yields the original path.
                var newFilename = String.Format("{0}\\{1}{2}{3}", Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename), passToUse.Name, Path.GetExtension(filename));

                log.InfoFormat("Setting up render pass {0} for {1}", option, newFilename);

                bool bChanged;

                // Grouping every setup change into one composite command lets the single Undo
                // further down revert the whole pass setup at once.
                using (changer.BeginCompositeCommand())
                {
                    bChanged = passToUse.Render();
                }

                // Render time, frame count and alpha display are saved here because the pass
                // branches below overwrite them, and they are written back after the callback.
                var currentRenderTime = renderDefinitionProvider.RenderDefinition.RenderTime;
                var currentFrameCount = renderDefinitionProvider.RenderDefinition.FrameCount;
                var currentShowAlpha = renderDefinitionProvider.RenderDefinition.ShowAlpha;

                // Clown and Object both use a short 2-second, 16-frame render. Clown also turns
                // alpha off and renders to the label target, while Object uses the alpha target
                // with a linear float resolver.
                if (option == RenderPassesOptions.Clown)
                {
                    renderDefinitionProvider.RenderDefinition.RenderTime = TimeSpan.FromSeconds(2.0);
                    renderDefinitionProvider.RenderDefinition.FrameCount = 16;
                    renderDefinitionProvider.RenderDefinition.ShowAlpha = false;
                    frameRenderer.InitializeLabelTarget();
                }
                else if (option == RenderPassesOptions.Object)
                {
                    renderDefinitionProvider.RenderDefinition.RenderTime = TimeSpan.FromSeconds(2.0);
                    renderDefinitionProvider.RenderDefinition.FrameCount = 16;
                    frameRenderer.InitializeAlphaTarget();
                    renderOutputComposer.FloatTargetResolver = RenderOutputComposer.FloatTargetResolver_Linear;
                }
                else if (option == RenderPassesOptions.Depth)
                {
                    // Depth uses the same short render settings and turns on matte visibility in
                    // the aux canvas through a transaction on the scene options. The matching
                    // transaction after the render turns it off again.
                    renderDefinitionProvider.RenderDefinition.RenderTime = TimeSpan.FromSeconds(2.0);
                    renderDefinitionProvider.RenderDefinition.FrameCount = 16;

                    // Show matte in aux canvas
                    using (var t = transactor.PushTransaction())
                    {
                        var attrs = new AttributeSet();
                        attrs.AssignAttribute("matte_visible_in_aux_canvas", true);
                        t.ModifyAttributes(sceneSetupNamesSource.OptionsName, attrs);
                    }

                    frameRenderer.InitializeDepthTarget();
                    renderOutputComposer.FloatTargetResolver = RenderOutputComposer.FloatTargetResolver_Depth;
                }
                else
                {
                    // Every other pass renders to the main target with the render definition
                    // unchanged.
                    frameRenderer.InitializeMainTarget();
                }

                log.DebugFormat("Calling render function {0}", renderAndSaveImage);

                // Passes are numbered across the caller's whole run; for example passIndex 1,
                // numPasses 3 and 4 selected passes give, at i = 2, index 1 × 4 + 2 = 6 out of 3 ×
                // 4 = 12.
                var bResult = renderAndSaveImage(newFilename, passIndex * passesToRender.Count + i, numPasses * passesToRender.Count);

                // Restoring runs before the result is checked, so the render definition is back to
                // its saved values even when this pass fails.
                renderDefinitionProvider.RenderDefinition.RenderTime = currentRenderTime;
                renderDefinitionProvider.RenderDefinition.FrameCount = currentFrameCount;
                renderDefinitionProvider.RenderDefinition.ShowAlpha = currentShowAlpha;

                // Only setups that report a change are undone; the Beauty setup returns false, so
                // no Undo is issued for it.
                if (bChanged)
                {
                    if (changer.CanUndo())
                    {
                        changer.Undo();
                    }
                    else
                    {
                        // Reached when a setup reported changes but the undo manager has nothing
                        // to undo; this only logs and continues.
                        log.DebugFormat("Something's amiss in {0} Land!", option);
                    }
                }

                // Runs before the failure check, so matte visibility is reset even if the Depth
                // render failed.
                if (option == RenderPassesOptions.Depth)
                {
                    // Hide matte in aux canvas
                    using (var t = transactor.PushTransaction())
                    {
                        var attrs = new AttributeSet();
                        attrs.AssignAttribute("matte_visible_in_aux_canvas", false);
                        t.ModifyAttributes(sceneSetupNamesSource.OptionsName, attrs);
                    }
                }

                // Returning here skips the remaining passes and the proxy-image restore below.
                if (!bResult)
                {
                    return false;
                }

                // Writes the captured proxy image back to the background texture, since the
                // AmbientOcclusion setup replaces it with the white image. This change is made
                // after the Undo and outside the composite command.
                if (projectCurrents.CurrentBackground?.Texture != null)
                {
                    changer.ChangeProperty(projectCurrents.CurrentBackground.Texture, "ProxyImage", originalProxyImage);
                }
            }

            return true;
        }

        #endregion

        #region Private Implementation

        /// <summary>
        /// Pass is immutable; Render looks passes up by RenderPassOption and uses Name as the
        /// filename suffix.
        /// </summary>
        struct Pass
        {
            public readonly String Name;
            public readonly RenderPassesOptions RenderPassOption;
            public readonly RenderPass Render;

            public Pass(String name, RenderPass renderPass, RenderPassesOptions renderPassesOption)
            {
                Name = name;
                Render = renderPass;
                RenderPassOption = renderPassesOption;
            }
        }

        /// <summary>
        /// Setup delegate that returns true when it recorded changes that Render must undo after
        /// the pass.
        /// </summary>
        delegate bool RenderPass();

        /// <summary>
        /// Renders the scene as it is, so nothing is changed and false tells Render to skip the
        /// Undo.
        /// </summary>
        bool RenderBeautyPass()
        {
            return false;
        }

        /// <summary>
        /// Marks every part instance to show only in environment passes and sets a white,
        /// reflection-free background that is shown only in the environment.
        /// </summary>
        bool RenderGroundShadowPass()
        {
            foreach (var p in dataProvider.Project.Traverse().Where(dataModel => dataModel is IPartInstanceDataModel).Select(dataModel => (IPartInstanceDataModel)dataModel))
            {
                changer.ChangeProperty(p, "ShowInEnvironmentPassesOnly", true);
            }

            if (projectCurrents.CurrentBackground != null)
            {
                changer.ChangeProperty(projectCurrents.CurrentBackground, "BackgroundColor", Color4F.White);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "ShowInEnvironmentOnly", true);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "EnableReflection", false);
            }

            return true;
        }

        /// <summary>
        /// Assigns one shared white metal with roughness 0.2 to every inventory material, replacing
        /// all their shaders with the same instance.
        /// </summary>
        bool RenderGlossPass()
        {
            var inventory = dataProvider.Project.Inventory;
            var metalMaterial = new MetalMaterial
            {
                SpecularColor = Color3F.White,
                Roughness = 0.2f
            };
            foreach (var material in inventory.Materials)
            {
                changer.ChangeProperty(material,
                    "Material",
                    metalMaterial);
            }
            return true;
        }

        /// <summary>
        /// Like the gloss pass, but with roughness 0.001 the shared metal is close to a mirror.
        /// </summary>
        bool RenderSpecularPass()
        {
            var inventory = dataProvider.Project.Inventory;
            var metalMaterial = new MetalMaterial
            {
                SpecularColor = Color3F.White,
                Roughness = 0.001f
            };
            foreach (var material in inventory.Materials)
            {
                changer.ChangeProperty(material,
                    "Material",
                    metalMaterial);
            }

            return true;
        }

        /// <summary>
        /// The diffuse colour is white scaled by 0.01, which is nearly black, under a clear coat
        /// with strength 0.4 and roughness 0.001.
        /// </summary>
        bool RenderBlackPaintPass()
        {
            var inventory = dataProvider.Project.Inventory;
            var paintMaterial = new PaintMaterial
            {
                DiffuseColor = Color3F.White * 0.01f,
                ClearCoat = 0.4f,
                ClearcoatRoughness = 0.001f
            };
            foreach (var material in inventory.Materials)
            {
                changer.ChangeProperty(material,
                    "Material",
                    paintMaterial);
            }

            return true;
        }

        /// <summary>
        /// Builds a new metal for each material so every one keeps its own roughness value.
        /// Materials with no shader fall back to roughness 0.001.
        /// </summary>
        bool RenderRoughnessPass()
        {
            var inventory = dataProvider.Project.Inventory;
            foreach (var material in inventory.Materials)
            {
                var metalMaterial = new MetalMaterial
                {
                    SpecularColor = Color3F.White,
                    Roughness = 0.001f
                };
                if (material.Material != null)
                {
                    metalMaterial.Roughness = material.Material.GetIBLSpecularRoughness();
                }
                changer.ChangeProperty(material,
                    "Material",
                    metalMaterial);
            }
            return true;
        }

        /// <summary>
        /// Adds a black matte to the inventory and assigns it to each part instance that has no
        /// material or a non-ColorMaterial, so only ColorMaterial surfaces stay lit. The background
        /// is set to black with no reflectivity. Because this runs inside the composite command,
        /// the Undo in Render also removes the added material.
        /// </summary>
        bool RenderIncandescencePass()
        {
            var blackMaterial = new MatteMaterial
            {
                DiffuseColor = Color3F.Black
            };

            // First add the black material to our material library
            var newMaterial = new InventoryMaterialDataModel
            {
                Material = blackMaterial
            };
            changer.AddReference(dataProvider.Project.Inventory, "Materials", newMaterial);

            // Now replace any non-Color materials with the black material
            foreach (var model in dataProvider.Project.Traverse().Where(dataModel => dataModel is IPartInstanceDataModel).Select(dataModel => (IPartInstanceDataModel)dataModel))
            {
                if (model.Material == null || !(model.Material.Material is ColorMaterial))
                {
                    changer.ChangeProperty(model,
                        "Material",
                        newMaterial);
                }
            }

            if (projectCurrents.CurrentBackground != null)
            {
                changer.ChangeProperty(projectCurrents.CurrentBackground, "BackgroundColor", Color4F.Black);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "ShowInEnvironmentOnly", true);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "Reflectivity", 0.0f);
            }

            return true;
        }

        /// <summary>
        /// Every inventory material becomes the same white matte, and its diffuse map is cleared so
        /// textures do not tint the result.
        /// </summary>
        bool RenderGlobalIlluminationPass()
        {
            var inventory = dataProvider.Project.Inventory;
            var whiteMaterial = new MatteMaterial
            {
                DiffuseColor = Color3F.White
            };
            // Replace all materials with the white material
            foreach (var material in inventory.Materials)
            {
                changer.ChangeProperty(material,
                    "Material",
                    whiteMaterial);
                changer.ChangeProperty(material,
                    "DiffuseMap",
                    (Daldarix.Common.DataModel.DataModels.IInventoryTextureDataModel)null);
            }

            return true;
        }

        /// <summary>
        /// Same white-matte substitution as the global illumination pass, plus a uniformly white
        /// environment: white proxy image, no physical sky, brightness 1.2, and every light in
        /// every light set deactivated.
        /// </summary>
        bool RenderAmbientOcclusionPass()
        {
            var inventory = dataProvider.Project.Inventory;
            var whiteMaterial = new MatteMaterial
            {
                DiffuseColor = Color3F.White
            };
            // Replace all materials with the white material
            foreach (var material in inventory.Materials)
            {
                changer.ChangeProperty(material,
                    "Material",
                    whiteMaterial);
                changer.ChangeProperty(material,
                    "DiffuseMap",
                    (Daldarix.Common.DataModel.DataModels.IInventoryTextureDataModel)null);
            }

            if (projectCurrents.CurrentBackground != null)
            {
                if (projectCurrents.CurrentBackground.Texture != null)
                {
                    changer.ChangeProperty(projectCurrents.CurrentBackground.Texture,
                        "ProxyImage",
                        whiteImage);
                }
                changer.ChangeProperty(projectCurrents.CurrentBackground, "EnablePhysicalSky", false);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "BackgroundColor", Color4F.White);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "Brightness", 1.2f);
            }
            if (projectCurrents.CurrentScene != null)
            {
                foreach (var l in projectCurrents.CurrentScene.LightSets.SelectMany(ls => ls.Lights, (ls, l) => l))
                {
                    changer.ChangeProperty(l, "Active", false);
                }
            }

            return true;
        }

        /// <summary>
        /// Serves both the Object and Depth passes. It changes the shader on each part instance's
        /// assigned material, so a material shared by several instances is changed once per
        /// instance. The background is made black and shadow-free.
        /// </summary>
        bool RenderObjectPass()
        {
            var modelList = dataProvider.Project.Traverse().Where(dataModel => dataModel is IPartInstanceDataModel).Select(dataModel => (IPartInstanceDataModel)dataModel);
            // The diffuse colour is white scaled by 2.0, brighter than plain white.
            var diffuseBrightness = new MatteMaterial
            {
                DiffuseColor = Color3F.White * 2.0f
            };
            foreach (var model in modelList)
            {
                if (model.Material != null)
                {
                    changer.ChangeProperty(model.Material,
                        "Material",
                        diffuseBrightness);
                }
            }

            if (projectCurrents.CurrentBackground != null)
            {
                changer.ChangeProperty(projectCurrents.CurrentBackground, "BackgroundColor", Color4F.Black);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "EnablePhysicalSky", false);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "EnableReflection", false);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "ShadowIntensity", 0.0f);
                changer.ChangeProperty(projectCurrents.CurrentBackground, "ShowInEnvironmentOnly", true);
            }

            return true;
        }

        /// <summary>
        /// Only the camera's depth of field is turned off; materials are left as they are, since
        /// the label target set in Render produces the output.
        /// </summary>
        bool RenderClownPass()
        {
            // Disable the depth of field for the clown pass
            changer.ChangeProperty(projectCurrents.CurrentCamera,
                "EnableDepthOfField",
                false);
            return true;
        }

        #endregion

        readonly IDataProvider dataProvider;
        /// <summary>
        /// All scene edits go through this undo manager so that one Undo per pass can revert them.
        /// </summary>
        readonly IUndoRedoManager changer;
        readonly IProjectCurrents projectCurrents;
        /// <summary>
        /// Value of the background texture's proxy image when this instance was built; Render
        /// writes it back after each successful pass.
        /// </summary>
        readonly Daldarix.Exchange.Imaging.Types.Image originalProxyImage;
        readonly FrameRenderer frameRenderer;
        readonly IRenderDefinitionProvider renderDefinitionProvider;
        readonly ITransactor transactor;
        readonly ISceneSetupNamesSource sceneSetupNamesSource;
        readonly IRenderOutputComposer renderOutputComposer;
        /// <summary>
        /// Substituted as the background proxy image in the ambient occlusion pass.
        /// </summary>
        Daldarix.Exchange.Imaging.Types.Image whiteImage;
        readonly Pass[] passes;

        /// <summary>
        /// Shared by all instances to log pass setup and render calls.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();
    }
}
