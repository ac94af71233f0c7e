/*
 * Tests of a raytrace scene API that builds a scene by declaring named elements in a transaction,
 * where each element points to others by name only. Every test runs the same set-up order first:
 * initialise the API, configure it with an empty GPU device list, then open a transaction. The
 * first test commits a one-triangle scene, renders it progressively into a target and checks both
 * the single frame result and the colour of the last pixel. The other two check which declaration
 * orders a transaction accepts: a reference to a material declared later, and a name that is
 * deleted and then declared again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using LANLETRA.ProRender.Visualize.Api;
using Xunit;

namespace Daldarix.Tests.ProRender
{
    public class RprVizApiTests
    {
        [Fact]
        public void ASceneDeclaredInATransactionRendersAFrameOfTheTargetSizeInTheBackgroundColour()
        {
            var api = new RprVizApi();
            api.InitializeNeuray();
            // Configure is called after InitializeNeuray and before any transaction is opened,
            // with no GPU devices listed; all three tests keep this order.
            api.Configure(new Configuration { GpuDevices = new List<IGpuDevice>() });

            // The using block disposes the transaction after Commit, so every declaration below
            // has to be made inside it.
            using (var transaction = api.CreateTransaction())
            {
                var mesh = new TriangleMesh();
                mesh.Vertices.AddRange(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0) });
                mesh.Normals.AddRange(new[] { Float3.ZAxis, Float3.ZAxis, Float3.ZAxis });
                mesh.Faces.Add(new Int3(0, 1, 2));
                // The name given here is how the instance below attaches this mesh; the instance's
                // "material" attribute points to "matte" in the same way, through a Ref that holds
                // the name.
                transaction.DeclareTriangleMesh("mesh", mesh);
                transaction.DeclareMaterial("matte", new Material { UserMaterial = new MatteMaterial(), Textures = new Dictionary<TextureChannel, TextureData>() });
                var part = new Instance { Attached = "mesh" };
                part.AssignAttribute("material", new Ref { Reference = "matte" });
                transaction.DeclareInstance("part", part);
                transaction.SetInstanceTransform("part", new InstanceTransform());
                // The resolution matches the render target size set below, and the aspect is that
                // ratio: 320 / 200 = 1.6.
                transaction.DeclareCamera("camera", new Camera { ResolutionX = 320, ResolutionY = 200, Aspect = 1.6 });
                // The camera joins the scene through its own instance "view", and the root group
                // holds both instances by name.
                transaction.DeclareInstance("view", new Instance { Attached = "camera" });
                var root = new Group();
                root.Attached.AddRange(new[] { "part", "view" });
                transaction.DeclareGroup("root", root);
                transaction.DeclareScene("scene", new Scene { RootGroup = "root" });
                var options = new Options();
                // This background colour is what the last pixel is compared against after the
                // render.
                options.AssignAttribute("env_backgroundColor", new Color4F(1f, 0f, 0.5f, 1f));
                transaction.DeclareOptions("options", options);
                transaction.Commit();
            }

            // The target gets the camera's resolution, so its pixel data holds 320 × 200 four-byte
            // pixels.
            var target = api.CreateRenderTarget(RenderTargetOptions.Default);
            target.SetSize(320, 200);
            var renderer = api.CreateRenderer("scene", "progressive", false);
            var results = new List<RenderResult>();
            // Results are collected as they arrive; the assertions below expect
            // BeginRender(target, true) to have raised FrameReady exactly once by the time it
            // returns.
            renderer.FrameReady += (sender, e) => results.Add(e.Result);

            Assert.True(renderer.BeginRender(target, true));

            Assert.Equal(RenderResult.Complete, Assert.Single(results));
            IntPtr data = target.GetData(0, 0);
            Assert.Equal(320, target.Width);
            Assert.Equal(200, target.Height);
            // RGBA bytes, the colour linearised with gamma 2.2 (0.5 becomes 55), opaque.
            byte[] last = new byte[4];
            // The last pixel starts at byte (320 × 200 − 1) × 4 = 63,999 × 4 = 255,996 from the
            // start of the data.
            Marshal.Copy(IntPtr.Add(data, (320 * 200 - 1) * 4), last, 0, 4);
            // Red 1 becomes 255, green 0 stays 0, and alpha 1 becomes 255; the blue byte follows
            // the conversion described above.
            Assert.Equal(new byte[] { 255, 0, 55, 255 }, last);
        }

        [Fact]
        public void AnInstanceMayReferToAMaterialDeclaredAfterIt()
        {
            var api = new RprVizApi();
            api.InitializeNeuray();
            api.Configure(new Configuration { GpuDevices = new List<IGpuDevice>() });

            using (var transaction = api.CreateTransaction())
            {
                var mesh = new TriangleMesh();
                mesh.Vertices.AddRange(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(0, 1, 0) });
                mesh.Normals.AddRange(new[] { Float3.ZAxis, Float3.ZAxis, Float3.ZAxis });
                mesh.Faces.Add(new Int3(0, 1, 2));
                transaction.DeclareTriangleMesh("mesh", mesh);
                var part = new Instance { Attached = "mesh" };
                part.AssignAttribute("material", new Ref { Reference = "matte" });

                // Record.Exception returns null only when nothing is thrown, so the instance, the
                // group and the scene must all be accepted while "matte" is still undeclared.
                Assert.Null(Record.Exception(() =>
                {
                    transaction.DeclareInstance("part", part);
                    var root = new Group();
                    root.Attached.Add("part");
                    transaction.DeclareGroup("root", root);
                    transaction.DeclareScene("scene", new Scene { RootGroup = "root" });
                }));
                // The material is declared after the instance that refers to it, and the commit
                // comes only after that.
                transaction.DeclareMaterial("matte", new Material { UserMaterial = new MatteMaterial(), Textures = new Dictionary<TextureChannel, TextureData>() });
                transaction.Commit();
            }
        }

        [Fact]
        public void AGroupDeletedAndDeclaredAgainUnderItsNameIsAccepted()
        {
            var api = new RprVizApi();
            api.InitializeNeuray();
            api.Configure(new Configuration { GpuDevices = new List<IGpuDevice>() });

            using (var transaction = api.CreateTransaction())
            {
                transaction.DeclareGroup("root", new Group());
                // A deleted name must be free to use again within the same transaction, before the
                // commit.
                transaction.Delete("root");

                Assert.Null(Record.Exception(() => transaction.DeclareGroup("root", new Group())));
                transaction.DeclareScene("scene", new Scene { RootGroup = "root" });
                transaction.Commit();
            }
        }
    }
}
