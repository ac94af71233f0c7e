/*
 * Backs an error report dialog. Setting ErrorReport fills the displayed text and chooses the icon,
 * and the commands record the user's choice in Result for the caller to read once the dialog
 * closes. The report's severity decides which buttons work: save-and-continue is disabled for
 * fatal errors, quit is disabled for minor ones, and copy to clipboard is always enabled.
 * ErrorReport must be set before the enable checks or the icon are read, since both read its
 * Severity.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation( Exclude = true )]
    class ErrorReportingViewModel : BaseViewModel
    {
        private bool allowContinue = true;
        private RelayCommand saveAsAndContinueCommand;
        private RelayCommand quitCommand;
        private RelayCommand copyToClipboardCommand;
        private ErrorReport errorReport;
        private ErrorReportResults result;
        private string errorText;

        /// <summary>
        /// Created on first read and cached. Its enable check is re-evaluated by WPF, so it follows
        /// the severity of whichever report is current.
        /// </summary>
        public ICommand SaveAsAndContinueCommand
        {
            get
            {
                if( saveAsAndContinueCommand == null )
                {
                    saveAsAndContinueCommand = new RelayCommand( param =>
                    {
                        SaveAsAndContinue();
                    }, param =>
                    {
                        return !( ErrorReport.Severity == ErrorSeverities.Fatal );
                    } );
                }

                return saveAsAndContinueCommand;
            }
        }

        public ICommand QuitCommand
        {
            get
            {
                if( quitCommand == null )
                {
                    quitCommand = new RelayCommand( param =>
                    {
                        Quit();
                    }, param =>
                    {
                        return ErrorReport.Severity != ErrorSeverities.Minor;
                    } );
                }

                return quitCommand;
            }
        }

        public ICommand CopyToClipboardCommand
        {
            get
            {
                if( copyToClipboardCommand == null )
                {
                    copyToClipboardCommand = new RelayCommand( param =>
                    {
                        CopyToClipboard();
                    } );
                }

                return copyToClipboardCommand;
            }
        }

        public ErrorReport ErrorReport
        {
            get
            {
                return errorReport;
            }
            set
            {
                // Assigning the same report again is ignored. Otherwise NotificationIcon is raised
                // as well, since it derives from the severity, and ErrorText is rebuilt from the
                // new report.
                if( errorReport == value )
                {
                    return;
                }

                errorReport = value;

                RaiseThisPropertyChanged( "ErrorReport" );
                RaisePropertyChanged( "NotificationIcon" );

                ErrorText = errorReport.BuildText();
            }
        }

        public bool AllowContinue
        {
            get
            {
                return allowContinue;
            }
            set
            {
                if( allowContinue == value )
                {
                    return;
                }
                allowContinue = value;
                RaiseThisPropertyChanged( "AllowContinue" );
            }
        }

        public ErrorReportResults Result
        {
            get
            {
                return result;
            }
            set
            {
                if( result == value )
                {
                    return;
                }
                result = value;
                RaiseThisPropertyChanged( "Result" );
            }
        }

        public string ErrorText
        {
            get
            {
                return errorText;
            }
            set
            {
                if( errorText == value )
                {
                    return;
                }
                errorText = value;
                RaiseThisPropertyChanged( "ErrorText" );
            }
        }

        public NotificationIcon NotificationIcon
        {
            get
            {
                // Errors and fatal errors map to the Error icon and warnings to Message.
                if( errorReport.Severity != ErrorSeverities.Minor )
                {
                    return NotificationIcon.Error;
                }

                return NotificationIcon.Information;
            }
        }

        /// <summary>
        /// Runs the standard WPF SaveAs command with a null target, so it routes from the element
        /// that has keyboard focus. Continue is then recorded whether or not anything handled the
        /// save.
        /// </summary>
        private void SaveAsAndContinue()
        {
            ApplicationCommands.SaveAs.Execute( null, null );
            Result = ErrorReportResults.Continue;
        }

        private void Quit()
        {
            // Only records the choice; acting on it is left to whoever reads Result.
            Result = ErrorReportResults.Quit;
        }

        private void CopyToClipboard()
        {
            // Builds the text afresh from the report rather than reading ErrorText, and places it
            // on the system clipboard as plain text.
            var data = new DataObject();
            data.SetText( errorReport.BuildText() );
            Clipboard.SetDataObject( data );
        }
    }
}
