/*
 * Lets the user gather files in a list box, load each one through AlnoNorBuildTester, and view a
 * timestamped report in Notepad, written to a new temporary file. The add and remove handlers
 * enable the run button only while the list holds items, and selection changes enable the remove
 * button. Each file gets one report line: vertex and face counts on success, a missing-DLL hint on
 * FileNotFoundException, or otherwise the exception's type name and message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using AlnoNorBuildTestCppCli;

namespace WellaNex
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        private readonly Microsoft.Win32.OpenFileDialog openFileDialog;

        public Window1()
        {
            InitializeComponent();

            // One dialog is created here and reused by every add click, so its read-only and
            // multiselect settings are set only once.
            this.openFileDialog = new Microsoft.Win32.OpenFileDialog();
            this.openFileDialog.ShowReadOnly = true;
            this.openFileDialog.Multiselect = true;
        }

        private void buttonAddTestFile_Click(object sender, RoutedEventArgs e)
        {
            bool? result = this.openFileDialog.ShowDialog();
            // Only a true result adds files; a cancelled or null result leaves the list and
            // buttons unchanged.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                foreach (string file in this.openFileDialog.FileNames)
                {
                    this.listBoxFilesToTest.Items.Add(file);
                }
                this.buttonRunTests.IsEnabled = this.listBoxFilesToTest.Items.Count > 0;
            }
        }

        private void buttonRemoveTestFile_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items changes SelectedItems, and
            // enumerating it directly while removing would fail.
            ArrayList selectedItems = new ArrayList(this.listBoxFilesToTest.SelectedItems);
            foreach (object item in selectedItems)
            {
                this.listBoxFilesToTest.Items.Remove(item);
            }
            this.buttonRunTests.IsEnabled = this.listBoxFilesToTest.Items.Count > 0;
        }

        private void listBoxFilesToTest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.buttonRemoveTestFile.IsEnabled = this.listBoxFilesToTest.SelectedItems.Count > 0;
        }

        private void buttonRunTests_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder result = new StringBuilder("AlnoNor Load Test at ");
            result.Append(DateTime.Now);
            result.AppendLine(":");
            result.AppendLine();

            // The cast to string holds because the add handler puts only file-name strings into
            // the list.
            foreach (string item in this.listBoxFilesToTest.Items)
            {
                result.Append("Loading ");
                result.Append(item);
                result.Append(": ");
                try
                {
                    AlnoNorFileData stats = TestFile(item);
                    result.AppendLine(string.Format("OK ({0} vertices, {1} faces)", stats.VertexCount, stats.FaceCount));
                }
                catch (FileNotFoundException)
                {
                    result.AppendLine("A DLL appears to be missing.  Please run ProcMon to determine which DLL was not found.");
                }
                catch (Exception ex)
                {
                    result.AppendLine(string.Format("{0} ({1})", ex.GetType().Name, ex.Message));
                }
            }

            // GetTempFileName creates an empty uniquely named file, so each run appends its report
            // to a fresh file.
            string outputPath = Path.GetTempFileName();
            File.AppendAllText(outputPath, result.ToString());
            System.Diagnostics.Process.Start("notepad.exe", outputPath);
        }

        private AlnoNorFileData TestFile(string filePath)
        {
            AlnoNorBuildTester tester = new AlnoNorBuildTester();
            return tester.TestFileLoad(filePath);
        }
    }
}
