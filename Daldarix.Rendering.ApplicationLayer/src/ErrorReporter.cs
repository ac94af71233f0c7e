/*
 * Shows a modal dialog for an error report and returns the result the user picked there. Creating
 * an instance makes it the global ErrorReporting.ErrorReporter. Setting MainWindow makes that
 * window the dialog's owner. ShowReport must run on the creating thread. It logs the report text,
 * and it blocks continuing when an OutOfMemoryException sits under the root exception.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Configuration;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class ErrorReporter : DispatcherObject, IErrorReporter
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Window mainWindow;

        public ErrorReporter()
        {
            ErrorReporting.ErrorReporter = this;
        }

        public object MainWindow
        {
            set
            {
                // A value that is not a Window sets null, which leaves the dialog without an
                // owner.
                mainWindow = value as Window;
            }
        }

        public ErrorReportResults ShowReport(ErrorReport errorReport)
        {
            if (Dispatcher != null)
            {
                // VerifyAccess throws InvalidOperationException when called from a thread other
                // than the creating one.
                VerifyAccess(); //throws.
            }

            logger.Error(errorReport.BuildText());

            ErrorReportingViewModel viewModel = new ErrorReportingViewModel();
            viewModel.ErrorReport = errorReport;


            Exception exception = errorReport.ExceptionObject as Exception;
            if (exception != null)
            {
                var ex = exception.FindExceptionTypeUnderRootException<OutOfMemoryException>();
                // Reports whose ExceptionObject is not an Exception keep the view model's default
                // AllowContinue.
                viewModel.AllowContinue = ex == null;
            }

            ErrorReportingWindow window = new ErrorReportingWindow
            {
                DataContext = viewModel,
                Owner = mainWindow
            };

            window.ShowDialog();

            return viewModel.Result;
        }        
    }
}
