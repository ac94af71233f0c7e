/*
 * Handles the project file workflow: new, close, load, save and save-as, with an isLibrary flag
 * choosing between a project and a library. It also unpacks packages, loads model files, and
 * handles window closing through CancelEventArgs. PreparingToSave is its only event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Daldarix.Common.Interfaces.System
{
    public interface IDocumentFileManager
    {
        void NewProject();
        void OnCloseProject();
        void OnWindowClosing(CancelEventArgs eventArgs);

        bool SaveProjectOrIgnoredDirty(bool isLibrary);
        bool OnLoadProjectFile(bool isLibrary);
        bool OnLoadProjectFile(string filename, bool isLibrary);

        bool OnSaveProject(bool isLibrary);
        void OnSaveProjectAs(bool isLibrary);
        void UnpackPackage(string filename);

        void LoadModelFiles(ICollection<string> filenames);

        event EventHandler PreparingToSave;
    }
}
