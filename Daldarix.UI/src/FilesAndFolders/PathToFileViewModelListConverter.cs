/*
 * Turns a path string into the children collection of the view model that FileSystemViewModel.Get
 * returns for it, so a folder path yields its lazily filled entries and a file path null.
 * Converting back is not supported.
 */
using Daldarix.Common.Interfaces.ViewModels;

using System;
using System.Reflection;
using System.Windows.Data;

namespace Daldarix.UI.FilesAndFolders
{
    [Obfuscation(Exclude = true)]
    public class PathToFileViewModelListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value is string text && !string.IsNullOrEmpty(text))
                {
                    return FileSystemViewModel.Get(text, null).Children;
                }
            }
            catch
            {
            }

            return null;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
