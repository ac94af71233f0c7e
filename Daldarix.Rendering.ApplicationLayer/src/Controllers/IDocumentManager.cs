/*
 * Declares the document lifecycle operations: creating, opening and importing projects; saving;
 * handling window closing; starting and repeating renders; and reading and clearing the dirty
 * state. Every save method except SaveProjectAsFor3dcc takes an optional synchronous flag that
 * defaults to false.
 */
using System;
using System.Reflection;
using System.Windows;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;

namespace Daldarix.Rendering.ApplicationLayer.Controllers;

[Obfuscation(Exclude = true)]
public interface IDocumentManager
{
    void NewProject();
    void NewProjectWithModelFiles(DataModelImporterOptions importerOptions);
    void OpenFile(DataModelImporterOptions importerOptions);
    void OpenFile(IWebFileViewModel file);
    void OpenProject(String file);
    void OpenProjectFor3dcc(String file);
    void OpenShadowRecoverProject(String folderPath);

    void UnloadProjectDocument();
    void SaveProject(Boolean synchronous = false);
    void SaveProjectAs(Boolean synchronous = false);
    void SaveProjectAs(String fileName, Boolean synchronous = false);
    void SaveProjectAsFor3dcc(string filename);
    /// <summary>
    /// Receives the closing event arguments together with a WPF input element.
    /// </summary>
    void Closing(DocumentClosingEventArgs eventArgs, IInputElement inputElement);
    void Render(Boolean showOptionsDialog, Boolean showInExternalWindow, IProjectCurrents projectCurrents);
    /// <summary>
    /// Unlike Render, which returns nothing, RepeatRender reports its outcome as a Boolean and
    /// takes a job view model instead of the dialog and window flags.
    /// </summary>
    Boolean RepeatRender(VizJobInfoVm jobInfoVm, IProjectCurrents projectCurrents);
    String GetOutputFolderFromRenderingOptions();

    Boolean IsOldBIFFile { get; }
    Boolean IsCurrentDocumentDirty { get; }
    void ClearDocumentDirtyFlag();
}
