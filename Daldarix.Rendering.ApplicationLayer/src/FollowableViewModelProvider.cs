/*
 * Collects the document's models, cameras, lights and patterns into one flat list of view models
 * and keeps it current. The constructor builds the list once, then subscribes to the document's
 * four collection-change events. Each change rebuilds the whole list and raises
 * AvailableFollowableViewModelsChanged, so subscribers should reread AvailableFollowableViewModels
 * after each notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class FollowableViewModelProvider
    {
        public event EventHandler<EventArgs> AvailableFollowableViewModelsChanged;
        private readonly DocumentViewModel _documentViewModel;
        /// <summary>
        /// A new list replaces this on each rebuild rather than being changed in place, so a
        /// sequence a consumer already holds keeps its old contents. It stays null if the provider
        /// was built with a null document.
        /// </summary>
        private IEnumerable<IBaseDataModelViewModel> _availableFollowableViewModels;

        public IEnumerable<IBaseDataModelViewModel> AvailableFollowableViewModels => _availableFollowableViewModels;

        public FollowableViewModelProvider(DocumentViewModel documentViewModel)
        {
            _documentViewModel = documentViewModel;

            // The first build runs before any handler can attach, so its change event reaches no
            // one.
            BuildAvailableModelsList();

            documentViewModel.AllModelsCollectionChanged += OnAllModelsCollectionChanged;
            documentViewModel.AllPatternsCollectionChanged += OnAllPatternsCollectionChanged;
            documentViewModel.CamerasCollectionChanged += OnCamerasLightsCollectionChanged;
            documentViewModel.LightsCollectionChanged += OnCamerasLightsCollectionChanged;
        }

        /// <summary>
        /// Drops every subscriber at once; the provider's own subscriptions to the document stay,
        /// so rebuilds continue.
        /// </summary>
        public void ResetEvents()
        {
            AvailableFollowableViewModelsChanged = null;
        }

        private void OnAllModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildAvailableModelsList();
        }

        private void OnAllPatternsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildAvailableModelsList();
        }

        /// <summary>
        /// Cameras and lights share this handler because either change needs the same full rebuild.
        /// </summary>
        private void OnCamerasLightsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildAvailableModelsList();
        }

        /// <summary>
        /// The order is models, then cameras, then lights, then patterns. A null collection is
        /// skipped, so a document holding only two cameras yields a list of just those two.
        /// </summary>
        private void BuildAvailableModelsList()
        {
            if (_documentViewModel == null)
                return;

            var availableModelsList = new List<IBaseDataModelViewModel>();

            if (_documentViewModel.AllModels != null)
                availableModelsList.AddRange(_documentViewModel.AllModels);

            if (_documentViewModel.Cameras != null)
                availableModelsList.AddRange(_documentViewModel.Cameras);

            if (_documentViewModel.Lights != null)
                availableModelsList.AddRange(_documentViewModel.Lights);

            if (_documentViewModel.AllPatterns != null)
                availableModelsList.AddRange(_documentViewModel.AllPatterns);

            _availableFollowableViewModels = availableModelsList;
            OnAvailableFollowableViewModelsChanged(EventArgs.Empty);
        }

        private void OnAvailableFollowableViewModelsChanged(EventArgs e)
        {
            AvailableFollowableViewModelsChanged?.Invoke(this, e);
        }
    }
}
