/*
 * Describes one tutorial entry: a thumbnail, a description and a URL. All three are fixed by the
 * constructor and exposed through getters only, so no change notification is ever raised.
 */
using System.Windows.Media;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class TutorialViewModel : BaseViewModel
    {
        private ImageSource _imageSource = null;
        private string _description = string.Empty;
        private string _tutorialUrl = string.Empty;

        public ImageSource Thumbnail
        {
            get { return _imageSource; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Url
        {
            get { return _tutorialUrl; }
        }

        /// <summary>
        /// Inside the constructor, Url names the parameter, not the read-only property of the same
        /// name.
        /// </summary>
        public TutorialViewModel(ImageSource image, string description, string Url)
        {
            _imageSource = image;
            _description = description;
            _tutorialUrl = Url;
        }
    }
}
