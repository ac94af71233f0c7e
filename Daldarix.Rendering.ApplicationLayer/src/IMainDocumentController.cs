/*
 * Exposes the main document's view model, its undo/redo manager and whether a project is loaded,
 * and receives a notice when live thumbnail updating is turned on or off.
 */
using Daldarix.Common.DataModel.Manage;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer
{
    [Obfuscation(Exclude = true)]
    public interface IMainDocumentController
    {
        DocumentViewModel DocumentViewModel { get; }
        IUndoRedoManager UndoRedoManager { get; }
        bool ProjectIsLoaded { get; }

        void OnEnableLiveThumbnailUpdateChanged(bool enabled);
    }
}
