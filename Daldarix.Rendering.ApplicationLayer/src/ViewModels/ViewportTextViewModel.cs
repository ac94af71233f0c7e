/*
 * Mirrors the 2D and 3D text lists of an ITextOverlayData into one observable list of
 * TextOverlayViewModel entries, and refreshes those entries on every drawing pass. The constructor
 * subscribes to both source collections and builds the full list; the change handlers then add or
 * remove entries as the sources change. BuildWorldPass copies text and color into each entry and
 * sets its screen position, projecting 3D points through the camera. OnBuiltUp registers the
 * instance as a viewport drawing extension, first replacing any registered instance of the same
 * type, and OnTearingDown unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class ViewportTextViewModel : BaseViewModel, IViewportDrawingExtension, IBuilderAware
    {
        public ObservableCollection<TextOverlayViewModel> Texts
        { get { return texts; } }
        private ObservableCollection<TextOverlayViewModel> texts = new ObservableCollection<TextOverlayViewModel>();
        private ITextOverlayData textSourceData;
        private IViewportDrawingExtensionManager viewDrawingExtensionManager;


        public ViewportTextViewModel(ITextOverlayData textSourceData,
            IViewportDrawingExtensionManager viewDrawingExtensionManager)
        {
            this.textSourceData = textSourceData;
            this.viewDrawingExtensionManager = viewDrawingExtensionManager;
            // Subscribing keeps the list in step with later changes, and RebuildAll then captures
            // whatever the sources already hold.
            textSourceData.Texts2D.CollectionChanged += Texts2DCollectionChanged;
            textSourceData.Texts3D.CollectionChanged += Texts3DCollectionChanged;
            RebuildAll();
        }

        private void Texts3DCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset removes only entries that mirror a 3D datum and leaves the 2D entries in
            // place.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Matches are collected first because removing from texts while enumerating it
                // would throw.
                var removeTexts = new List<TextOverlayViewModel>();
                foreach (var text in texts)
                    if (text.Source3D != null)
                        removeTexts.Add(text);
                foreach (var removeText in removeTexts)
                    texts.Remove(removeText);
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // New entries are appended at the end, so their order follows arrival and not the
                // source index.
                foreach (TextOverlayDatum3D added in e.NewItems)
                    texts.Add(new TextOverlayViewModel() { Source3D = added });
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var removed in e.OldItems)
                {
                    // Entries are matched by reference. The break stops at the first match, which
                    // also keeps the loop from continuing over the collection it just changed.
                    foreach (var text in texts)
                        if (text.Source3D == removed)
                        {
                            texts.Remove(text);
                            break;
                        }
                }
            }
        }

        private void Texts2DCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same handling as the 3D handler, keyed on Source2D instead.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                var removeTexts = new List<TextOverlayViewModel>();
                foreach (var text in texts)
                    if (text.Source2D != null)
                        removeTexts.Add(text);
                foreach (var removeText in removeTexts)
                    texts.Remove(removeText);
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TextOverlayDatum2D added in e.NewItems)
                    texts.Add(new TextOverlayViewModel() { Source2D = added });
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var removed in e.OldItems)
                {
                    foreach (var text in texts)
                        if (text.Source2D == removed)
                        {
                            texts.Remove(text);
                            break;
                        }
                }
            }
        }

        private void RebuildAll()
        {
            // Clearing first lets a rebuild run without duplicating entries; all 2D entries come
            // before all 3D entries.
            texts.Clear();
            foreach (var source in textSourceData.Texts2D)
                texts.Add(new TextOverlayViewModel() { Source2D = source });
            foreach (var source in textSourceData.Texts3D)
                texts.Add(new TextOverlayViewModel() { Source3D = source });
        }
        public int Priority
        {
            get { return 1; }
        }

        public void BuildWorldPass(IProjectDrawingStrategy strategy, IDrawingPass pass)
        {
            var fullCameraMatrix = pass.FullCameraMatrix;
            // Notifies the source once per pass, before any entry is read.
            textSourceData.FrameDrawn();
            foreach (TextOverlayViewModel model in texts)
            {
                if (model.Source3D != null)
                {
                    TextOverlayDatum3D staticCall = model.Source3D;
                    // The point is extended with w = 1, transformed by the full camera matrix and
                    // then passed through ProjectHomogeneous.
                    var homoPoint = fullCameraMatrix.Transform(new Float4(staticCall.Point, 1)).ProjectHomogeneous();
                    // Maps x from -1..1 to 0..Width and flips y so that 1 is the top edge. For
                    // example, with an 800x600 viewport, x = 0.5 gives 800 * 0.75 = 600, and y =
                    // 0.5 gives 600 * 0.25 = 150.
                    var viewPoint = new System.Windows.Point(
                        pass.FrameContext.Viewport.Width * (homoPoint.x * 0.5f + 0.5f),
                        pass.FrameContext.Viewport.Height * (-homoPoint.y * 0.5f + 0.5f)
                            );
                    // These setters skip unchanged values, so a static label raises no
                    // notifications from frame to frame.
                    model.Text = staticCall.Text;
                    model.ViewPoint = viewPoint;
                    // Copies the source color channel by channel into a WPF Color.
                    model.ForegroundColor = System.Windows.Media.Color.FromArgb(staticCall.Color.A, staticCall.Color.R, staticCall.Color.G, staticCall.Color.B);
                }
                else if (model.Source2D != null)
                {
                    TextOverlayDatum2D staticCall = model.Source2D;
                    model.Text = model.Source2D.Text;
                    // 2D points are used as view coordinates directly, with no projection.
                    model.ViewPoint = model.Source2D.Point;
                    model.ForegroundColor = System.Windows.Media.Color.FromArgb(staticCall.Color.A, staticCall.Color.R, staticCall.Color.G, staticCall.Color.B); 
                }
            }
        }

        public void OnBuiltUp(string id)
        {
            // ToList takes a snapshot so that unregistering does not alter the sequence being
            // enumerated. The exact runtime-type match leaves a single registered instance of this
            // type.
            foreach (var prevText in viewDrawingExtensionManager.Extensions.Where(re => re.GetType() == this.GetType()).ToList())
                viewDrawingExtensionManager.UnregisterExtension(prevText);
            viewDrawingExtensionManager.RegisterExtension(this);
        }

        public void OnTearingDown()
        {
            // Unregisters only this instance.
            viewDrawingExtensionManager.UnregisterExtension(this);
        }
    }
}
