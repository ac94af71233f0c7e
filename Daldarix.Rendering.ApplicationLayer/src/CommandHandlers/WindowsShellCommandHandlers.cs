/*
 * Handles the WPF Cut, Copy, Paste and Delete commands for file-system paths, acting as an
 * in-process clipboard that hands the real file work to the shell service. Cut and Copy record the
 * path list passed as the command parameter. Paste takes a target directory as its parameter and
 * moves or copies the recorded paths into it, passing the main window and a status text to the
 * shell call. The CanExecute handlers check that the paths exist on disk, so each command is
 * enabled only when there is something real to act on.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.IO;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    internal class WindowsShellCommandHandlers : CommandHandlersBase
    {
        private readonly IWindowsShell windowsShell;
        private readonly IMainWindowProvider mainWindowProvider;

        /// <summary>
        /// Paths recorded by Copy or Cut. At most one of the two is non-null at a time, because
        /// Copy and Cut each clear the other and a finished move clears both.
        /// </summary>
        private IEnumerable<string> copiedFiles;
        private IEnumerable<string> cutFiles;

        public WindowsShellCommandHandlers(IWindowsShell windowsShell, IMainWindowProvider mainWindowProvider)
        {
            this.windowsShell = windowsShell;
            this.mainWindowProvider = mainWindowProvider;

            commandBindings.Add(new CommandBinding(ApplicationCommands.Cut, ExecuteCut, CanExecuteCut));
            commandBindings.Add(new CommandBinding(ApplicationCommands.Copy, ExecuteCopy, CanExecuteCopy));
            commandBindings.Add(new CommandBinding(ApplicationCommands.Paste, ExecutePaste, CanExecutePaste));
            commandBindings.Add(new CommandBinding(ApplicationCommands.Delete, ExecuteDelete, CanExecuteDelete));
        }

        private void ExecuteCut(object sender, ExecutedRoutedEventArgs e)
        {
            var files = e.Parameter as IEnumerable<string>;
            if (files == null)
                return;

            copiedFiles = null;
            // The paths are copied into a new list, so later changes to the caller's collection
            // don't alter what Paste will act on.
            cutFiles = new List<string>(files);

            e.Handled = true;
        }

        private void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            var files = e.Parameter as IEnumerable<string>;
            if (files == null)
                return;

            // The query is marked handled even when no path exists, so CanExecute stays at its
            // default of false and the query stops routing here.
            e.Handled = true;

            foreach (var path in files)
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                    continue;

                e.CanExecute = true;
                break;
            }
        }

        private void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            var files = e.Parameter as IEnumerable<string>;
            if (files == null)
                return;

            cutFiles = null;
            copiedFiles = new List<string>(files);

            e.Handled = true;
        }

        private void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy uses the same rule as Cut: it is enabled when at least one given path exists as
            // a file or directory.
            CanExecuteCut(sender, e);
        }

        private void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
            var targetDirectory = e.Parameter as string;
            if (string.IsNullOrEmpty(targetDirectory))
                return;

            // Handled is set before the directory check, so a paste into a missing folder is used
            // up as a no-op.
            e.Handled = true;

            if (!Directory.Exists(targetDirectory))
                return;

            if (cutFiles != null)
            {
                foreach (var path in cutFiles)
                {
                    // If any recorded path has vanished, the whole paste is dropped rather than
                    // moving only part of the set.
                    if (!File.Exists(path) && !Directory.Exists(path))
                        return;
                }

                var targetFiles = new List<string>();
                foreach (var path in cutFiles)
                {
                    // Each item keeps its name under the target; for example, C:\a\b.txt pasted
                    // into D:\x becomes D:\x\b.txt.
                    targetFiles.Add(Path.Combine(targetDirectory, Path.GetFileName(path)));
                }

                windowsShell.MoveFiles(mainWindowProvider.Win32Window, cutFiles, targetFiles, "Moving...", true);

                // Moved sources no longer exist at their old paths, so both lists are cleared. A
                // copy list is kept, which allows repeated pastes.
                cutFiles = copiedFiles = null;
                return;
            }

            if (copiedFiles != null)
            {
                foreach (var path in copiedFiles)
                {
                    if (!File.Exists(path) && !Directory.Exists(path))
                        return;
                }

                var targetFiles = new List<string>();
                foreach (var path in copiedFiles)
                {
                    targetFiles.Add(Path.Combine(targetDirectory, Path.GetFileName(path)));
                }

                windowsShell.CopyFiles(mainWindowProvider.Win32Window, copiedFiles, targetFiles, "Copying...", true);
            }
        }

        private void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            var targetDirectory = e.Parameter as string;
            if (string.IsNullOrEmpty(targetDirectory))
                return;

            e.Handled = true;
            // CanExecute is set to false here so that the checks below only need to switch it on.
            e.CanExecute = false;

            if (!Directory.Exists(targetDirectory))
                return;

            // These checks mirror ExecutePaste, so Paste is enabled when ExecutePaste would reach
            // a shell call.
            if (cutFiles != null)
            {
                foreach (var path in cutFiles)
                {
                    if (!File.Exists(path) && !Directory.Exists(path))
                        return;
                }

                e.CanExecute = true;
                return;
            }

            if (copiedFiles != null)
            {
                foreach (var path in copiedFiles)
                {
                    if (!File.Exists(path) && !Directory.Exists(path))
                        return;
                }

                e.CanExecute = true;
            }
        }

        private void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            var files = e.Parameter as IEnumerable<string>;
            if (files != null)
            {
                // Holding Shift deletes the items permanently; otherwise they go to the recycle
                // bin.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    windowsShell.DeleteFiles(mainWindowProvider.Win32Window, files, "Deleting...");
                else
                    windowsShell.RecycleFiles(mainWindowProvider.Win32Window, files, "Recycling...");
            }

            // The command is marked handled even when the parameter is not a string sequence.
            e.Handled = true;
        }

        private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is enabled under the same existence rule as Cut.
            CanExecuteCut(sender, e);
        }
    }
}
