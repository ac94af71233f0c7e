/*
 * Holds the toolbar view model given at construction and keeps a reference to the containing
 * element set through Init or SetParentView.
 */
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using System.Windows;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public class ToolbarController
    {
        private readonly ToolbarViewModel viewModel;

        private FrameworkElement parentView;

        public ToolbarController(ToolbarViewModel toolbarViewModel)
        {
            viewModel = toolbarViewModel;
        }

        public ToolbarViewModel ViewModel {  get { return viewModel; } }

        /// <summary>
        /// Init only forwards to SetParentView, so calling either later replaces the stored
        /// element.
        /// </summary>
        public void Init(FrameworkElement containerView)
        {
            SetParentView(containerView);
        }

        public void SetParentView(FrameworkElement newParentView)
        {
            parentView = newParentView;
        }

    }
}
