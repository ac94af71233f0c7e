/*
 * Declares two ways, internal or external, to open an orbit view for the same DocumentViewModel.
 */
using System.Reflection;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public interface IOrbitViewCreator
    {
        void NewInternalView(DocumentViewModel documentViewModel);
        void NewExternalView(DocumentViewModel documentViewModel);
    }
}
