/*
 * Renders views that circle the camera target on several orbits, each tilted at an evenly spaced
 * angle, then wraps the views in a web page. Perform runs RenderFrames, which hands each orbit to
 * RenderOrbit. RenderOrbit moves the animation camera, then renders and saves each view, and it
 * writes a thumbnail from the very first one. Any failed render stops the chain, so no web page is
 * built and no output item is added.
 */
using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    public class PanoTurntableRenderingExecutor : PanoramicRenderingExecutor
    {
        protected override string ExecutorDescription
        {
            get { return "Interactive Image"; }
        }

        public PanoTurntableRenderingExecutor( OfflineRenderingStatus status, IRenderExecutorExecutorContext viewContext, IRenderDefinitionProv renderDefinitionProvider, IDelayedBatchOperator delayedBatchOperator, IDataProvider dataProvider, IUndoRedoManager changer, OfflineImageSaving offlineImageSaving, IImageManager imageManager, OfflineCommunicationManagement offlineCommunicationManagement, ISystemTrayIcon systemTrayIcon, IProjectCurrents projectCurrents, NextFrameCommandStore nextFrameCommandStore, IAnimationDataProvider animationDataProvider, IAnimationPositionChanger animationPositionChanger, IAnimationChanger animationChanger )
            : base(status, viewContext, renderDefinitionProvider, delayedBatchOperator, dataProvider, changer, offlineImageSaving, imageManager, offlineCommunicationManagement, systemTrayIcon, projectCurrents, nextFrameCommandStore, animationDataProvider, animationPositionChanger, animationChanger)
        {
        }

        /// <summary>
        /// Open.html in the job folder is the only item this method adds to RenderOutput.
        /// </summary>
        protected override void Perform()
        {
            if ( !RenderFrames( CameraTarget, CameraPosition ) )
                return;

            if ( !RenderVrHelper.CreateWebPage( JobOutputPath, RenderOutputSettings ) )
                return;

            RenderOutput.Add( new OutputItemDm(Path.Combine( JobOutputPath, "Open.html" )) );
        }

        protected override void PrepareCamera()
        {
            AnimChanger.ChangeProperty( AnimationCamera, "IsAimable", false );
        }

        private bool RenderFrames( Float3 targetPosition, Float3 startPosition )
        {
            // Images are numbered across all orbits, so with 24 per orbit on 3 orbits every render
            // call gets a total of 72.
            uint totalNumberOfImages = RenderOutputSettings.InteractiveSettings.NumImagesPerOrbit * RenderOutputSettings.InteractiveSettings.NumOrbits;
            // Orbits split the angle range evenly from StartAngle, so EndAngle itself is never
            // reached: 0 to 90 degrees over 3 orbits gives tilts of 0, 30 and 60, which are turned
            // into radians below.
            float orbitInterval = ( RenderOutputSettings.InteractiveSettings.EndAngle - RenderOutputSettings.InteractiveSettings.StartAngle ) / RenderOutputSettings.InteractiveSettings.NumOrbits;
            float orbitAngle = RenderOutputSettings.InteractiveSettings.StartAngle;

            orbitInterval = orbitInterval / 180 * (float)Math.PI;
            orbitAngle = orbitAngle / 180 * (float)Math.PI;

            // Before any rotation the camera sits along negative Z, at the start position's
            // distance from the target.
            var offset = new Float3( 0, 0, -( targetPosition - startPosition ).Magnitude() );

            for ( var orbitNumber = 0; orbitNumber < RenderOutputSettings.InteractiveSettings.NumOrbits; orbitNumber++ )
            {
                // Each orbit tilts the offset about X. One failed orbit ends the series, and with
                // zero orbits true is returned without rendering.
                if ( !RenderOrbit( offset.RotateAroundX( CameraHelpers.KosherizeAngle( orbitAngle ) ), targetPosition, orbitNumber, (int)totalNumberOfImages ) )
                    return false;
                orbitAngle += orbitInterval;
            }

            return true;
        }

        private bool RenderOrbit( Float3 offset, Float3 target, int orbitNumber, int total )
        {
            // Numbers are 1-based and continue across orbits: with 24 per orbit, orbit 1 renders
            // images 25 to 48.
            long imageNumber = 1 + orbitNumber * RenderOutputSettings.InteractiveSettings.NumImagesPerOrbit;
            // Steps of 2π over the image count stop short of a full turn, so an orbit's first and
            // last views never coincide.
            float angleInterval = (float)( 2 * Math.PI ) / (float)RenderOutputSettings.InteractiveSettings.NumImagesPerOrbit;
            var angle = 0f;
            while ( imageNumber <= ( orbitNumber + 1 ) * RenderOutputSettings.InteractiveSettings.NumImagesPerOrbit )
            {
                var pos = offset.RotateAroundY( angle ) + target;

                AnimPosChanger.ChangeAimTargetPosition( AnimationCamera, Matrix34.Translation( target ) );
                AnimPosChanger.ChangeWorldPosition( AnimationCamera, Matrix34.LookAt( pos, target ) );

                var filename = RenderOutputNamingHelper.BuildVrOutputFilename( JobOutputPath, RenderOutputSettings, (int)imageNumber );

                // An empty result from RenderAndSave counts as a failure.
                if( !RenderAndSave( filename, (int)imageNumber, total ).Any())
                    return false;

                // Only the first view of the first orbit is used for the thumbnail. It is reloaded
                // from the name BuildInteractiveStereoFilename gives for the camera's stereo mode,
                // passed to DoResize with 320, and saved in the job folder as thumbnail plus that
                // file's extension.
                if ( orbitNumber == 0 && angle == 0 )
                {
                    filename = RenderOutputNamingHelper.BuildInteractiveStereoFilename( filename, AnimationCamera.StereoMode );
                    var image = ImageManager.LoadImage( filename, new DummyProgressState() );
                    var thumb = ImageManager.DoResize( image, new DummyProgressState(), 320, out _ );
                    var outputPath = Path.Combine( JobOutputPath, "thumbnail" + Path.GetExtension( filename ) );
                    ImageManager.SaveBitmapSource( thumb, outputPath, 1.0f, new DummyProgressState() );
                }

                imageNumber++;
                angle += angleInterval;
            }

            return true;
        }


    }
}
