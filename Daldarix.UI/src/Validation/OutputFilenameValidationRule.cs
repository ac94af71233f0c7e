/*
 * Checks an output name against its target folder before the IllegalCharValidationRule base
 * applies its own checks. In order, it rejects a name that already exists as a directory inside
 * OutputFolder.Dir, a name whose estimated full path would exceed MaxPath, and a name matching an
 * InvalidKeywords entry once upper-cased; the first failure's message is returned. OutputFolder
 * must be set before validation because its Dir is read on every call, though a null Dir counts as
 * length 0.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.Base.General;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.LocalizationResources.TooltipResources;

namespace Daldarix.UI.Validation
{
    public class OutputFilenameValidationRule : IllegalCharValidationRule
    {
        private const int MaxPath = 260;
        private const int PathBuffer = 50;

        public FolderObject OutputFolder { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = (string)value;

            var newFileNameLength = str?.Length ?? 0;
            var projectOutputFolderLength = OutputFolder.Dir?.Length ?? 0;
            
            //Note that magic numbers below account for two <filename>.<RenderExt> images in the
            // longest path and some extra buffer
            var totalPathLength = 2 * newFileNameLength + projectOutputFolderLength + PathBuffer;


            if (Directory.Exists(OutputFolder.Dir + @"\" + str))
            {
                return new ValidationResult(false,
                    NodePropertiesResource.CN_Already_Exists);
            }


            if (totalPathLength > MaxPath)
            {
                // Reports how many characters to remove: a 100-character folder and a 60-character
                // name give 2*60+100+50 = 270 > 260, and 60 - (260-100-50)/2 = 60 - 55 = 5. The
                // halving uses integer division, so a 101-character folder yields 60 - 54 = 6.
                var charOverLimit = newFileNameLength - ((MaxPath - projectOutputFolderLength - PathBuffer) / 2);
                var errorMessage = string.Format(TooltipResource.C_Too_Many_Characters, charOverLimit);
                return new ValidationResult(false,
                    errorMessage);
            }

            // The upper-cased name is compared for exact equality with each entry, so any casing
            // of a keyword is caught only if the InvalidKeywords entries are themselves upper
            // case.
            if (InvalidKeywords.Any(word => str.ToUpper().Equals(word)))
            {
                var message = "Reserved namespace " + str + " cannot be used as a valid file name!";
                return new ValidationResult(false, message);
            }

            return base.Validate(value, cultureInfo);
        }

    }

    /// <summary>
    /// Derives from DependencyObject so Dir can receive a binding value.
    /// </summary>
    public class FolderObject : DependencyObject
    {
        public string Dir
        {
            get { return (string)GetValue(DirProperty); }
            set { SetValue(DirProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Dir.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DirProperty =
            DependencyProperty.Register("Dir", typeof(string), typeof(FolderObject), new PropertyMetadata(null));
        
    }
}
