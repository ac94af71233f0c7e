/*
 * Renders a panorama as six cube-face images taken from the camera's current position. Each face
 * is produced by repointing the camera through the transient changer and handing an output
 * filename to a render callback supplied by the caller. Once all faces are saved, a web page is
 * generated in the job folder and, if that succeeds, launched.
 */
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;
using System.Diagnostics;
using System.IO;

namespace Daldarix.Rendering.ApplicationLayer.RasterRender
{
    public class PanoRasterRenderer
    {
        protected string jobOutputPath;
        protected RenderingOptionsViewModel renderOptions;
        protected RenderDefinition renderDef;
        protected IProjectDocument projectDocument;
        protected ITransientDataChanger transientChanger;
        protected ICameraDataModel camera;


        protected IProgressState ps;
        /// <summary>
        /// Set by DoRender, and must be set before RenderAndSave runs.
        /// </summary>
        Action<string> renderAction;

        public PanoRasterRenderer(string jobOutputPath, RenderingOptionsViewModel renderOptions,  
            RenderDefinition renderDef, IProjectDocument projectDocument, ITransientDataChanger transientChanger,
            ICameraDataModel camera, IProgressState ps)
        {
            this.jobOutputPath = jobOutputPath;
            this.renderOptions = renderOptions;
            this.renderDef = renderDef;
            this.projectDocument = projectDocument;
            this.transientChanger = transientChanger;
            this.camera = camera;
            this.ps = ps;
        }

        public void DoRender(Action<string> render)
        {
            // Stored before Perform because every face rendered inside Perform calls back through
            // this delegate.
            renderAction = render;
            Perform();
        }

        protected virtual void Perform()
        {
            // Prepares the camera before any face is rendered, so each view uses it in its
            // panorama setup.
            RenderPanoHelper.PrepareCamera(transientChanger, camera, camera.CameraType);

            RenderFrames();

            // create html
            var success = RenderPanoHelper.CreateWebPage(jobOutputPath, renderDef.ToRenderOutputSettings(), camera.StereoMode);

            // The viewer is launched only when page creation reports success.
            if (success)
                ViewResult(RenderPanoHelper.ExeName);
        }

        void RenderFrames()
        {
            // camera position
            var center = camera.Position.D;
            // One image per cube face.
            var numFrames = 6;

            // Faces go in the order -Z, +X, +Z, -X, +Y, -Y, each with Y as up.
            RenderView(center, -Float3.ZAxis, Float3.YAxis, 1, numFrames);
            RenderView(center, Float3.XAxis, Float3.YAxis, 2, numFrames);
            RenderView(center, Float3.ZAxis, Float3.YAxis, 3, numFrames);
            RenderView(center, -Float3.XAxis, Float3.YAxis, 4, numFrames);
            // The up and down faces cannot use Y as up, because forward would be parallel to it
            // and the cross product in RenderView would be zero. They use +Z and NegZAxis instead.
            RenderView(center, Float3.YAxis, Float3.ZAxis, 5, numFrames);
            RenderView(center, -Float3.YAxis, Float3.NegZAxis, 6, numFrames);
        }

        void RenderView(Float3 pos, Float3 forward, Float3 up, int current, int total)
        {
            // change aim and orientation to match current vector
            transientChanger.ChangeAimTargetPosition(camera, Matrix34.Translation(pos + forward));
            // The camera matrix is built from right (forward cross up), up and the negated forward
            // axis, with pos as the translation. So the camera's local Z axis points opposite to
            // where it looks.
            transientChanger.ChangeWorldPosition(camera, new Matrix34(Float3.Cross(forward, up), up, -forward, pos));

            // The one-based face index is passed as current minus 1, so filenames carry indices 0
            // to 5.
            RenderAndSave(Path.Combine(jobOutputPath, RenderOutputNamingHelper.BuildPanoOutputFilename(renderDef.ToRenderOutputSettings(), (current - 1).ToString())));
        }

        protected void RenderAndSave(string outputFilename)
        {
            renderAction.Invoke(outputFilename);
        }

        protected void ViewResult(string filename)
        {
            var process = new Process();
            // The file is resolved against the job output folder, where the web page was created.
            process.StartInfo.FileName = Path.Combine(jobOutputPath, filename);
            process.Start();
        }
    }
}
