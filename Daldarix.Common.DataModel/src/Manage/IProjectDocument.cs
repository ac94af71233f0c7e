/*
 * Declares the lifecycle of the open project document. It can start empty or from a project data
 * model, or be created from a template path or stream. It loads from a file or folder and saves.
 * It also handles unpackaged project data in a directory and shuts down. It raises Initialized,
 * ShuttingDown and Saved and exposes the project name, file name and related flags.
 */
using System;
using System.Reflection;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IProjectDocument
    {
        event EventHandler<EventArgs> Initialized;
        event EventHandler<EventArgs> ShuttingDown;
        event EventHandler<EventArgs> Saved;

        bool IsInitialized { get; }
        string ProjectName { get; }
        string Filename { get; }
        bool FilenameConfirmed {get; set;}

        bool RemovePreviousTempStorage { get; set; }

        void Initialize();
        void Initialize(IProjectDataModel newProject);

        void NewProjectFromTemplate(string title, string templatePath);
        void NewProjectFromTemplate(string title, System.IO.Stream templateStream);

        void LoadProjectFile(string fileName, bool openAsTemporary);
        void LoadProjectFolder(string folderPath);

        /// <summary>
        /// Saves projectCurrents to newFilename; saveAsCopy and buildProjectThumbnail, which
        /// defaults to true, shape that save.
        /// </summary>
        void SaveProjectFile(IProjectCurrents projectCurrents, string newFilename, bool saveAsCopy, bool buildProjectThumbnail = true);
        
        void Shutdown();

        void LoadFailed();
        void LoadUnpackagedProjectData(string rootProjectDataDirectory);

        /// <summary>
        /// The four GUID sequences name cameras, configurations, model sets and animation sets by
        /// id, alongside the flag limiting output to data referenced by simpleCurrents.
        /// </summary>
        void SaveUnpackagedProjectData(IProjectCurrents simpleCurrents, string rootProjectDataDirectory, bool includeOnlyDataReferencedByProjectCurrents, System.Collections.Generic.IEnumerable<Guid> cameras, System.Collections.Generic.IEnumerable<Guid> configurations, System.Collections.Generic.IEnumerable<Guid> modelSets, System.Collections.Generic.IEnumerable<Guid> animationSets, bool buildThumbnail);

        void SetEventArgs(EventArgs eventArgs);
    }
}
