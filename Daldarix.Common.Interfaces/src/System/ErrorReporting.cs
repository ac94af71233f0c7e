/*
 * Installs handlers for unhandled exceptions on the dispatcher, the WPF application and the
 * AppDomain. Each exception becomes an ErrorReport, which is announced through ErrorGenerated and
 * then shown, either through an assigned IErrorReporter or through a plain message box. Initialize
 * runs once from the static constructor on whichever thread first touches the class, and that
 * thread's dispatcher is captured. Initialize, Shutdown and the dispatcher handlers then verify
 * that they run on it. Dispatcher exceptions are treated as recoverable and marked handled.
 * AppDomain exceptions are marshalled onto that dispatcher and shut the application down when they
 * are terminating or when the user picks Quit.
 */
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.LocalizationResources.CommonResources;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Common.Interfaces.System
{
    public static class ErrorReporting
    {
        /// <summary>
        /// Makes sure the fallback message box in UnhandledException appears at most once per
        /// process, even when several failures arrive.
        /// </summary>
        private static bool messageBoxOfDoomShown;
        /// <summary>
        /// Captured during type initialization, so it belongs to the thread that first used
        /// ErrorReporting. All marshalling and access checks go through this dispatcher.
        /// </summary>
        private static readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        public static event EventHandler<ErrorReportEventArgs> ErrorGenerated;

        /// <summary>
        /// False if we're showing dialogs, etc. True if we shouldn't be in interactive mode but instead should just log
        /// errors, shut down and ignore any further errors
        /// </summary>
        public static bool NonInteractiveMode { get; set; }

        static ErrorReporting()
        {
            Initialize();
        }

        /// <summary>
        /// Exceptions thrown by subscribers are swallowed so that a faulty ErrorGenerated handler
        /// cannot stop the report from being returned and shown. The sender is null because the
        /// class is static.
        /// </summary>
        private static ErrorReport GenerateErrorReport(string description, ErrorSeverities severity, object exceptionObject)
        {
            var errorReport = new ErrorReport(description, severity, exceptionObject);

            try
            {
                if (ErrorGenerated != null)
                {
                    ErrorGenerated(null, new ErrorReportEventArgs(errorReport));
                }
            }
            catch (Exception)
            {
            }

            return errorReport;
        }

        private static bool CheckAccess()
        {
            return dispatcher.CheckAccess();
        }

        /// <summary>
        /// Dispatcher.VerifyAccess throws InvalidOperationException when called from any thread
        /// other than the captured dispatcher's thread.
        /// </summary>
        private static void VerifyAccess()
        {
            if (dispatcher != null)
            {
                dispatcher.VerifyAccess();
            }
        }

        #region UnhandledException

        /// <summary>
        /// AppDomain.UnhandledException can arrive on any thread. The call is marshalled
        /// synchronously to the captured dispatcher so that dialogs and
        /// Application.Current.Shutdown run on that thread.
        /// </summary>
        private static void Thread_UnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            if (CheckAccess())
            {
                UnhandledException(sender, eventArgs);
            }
            else
            {

                dispatcher.Invoke(new UnhandledExceptionDelegate(UnhandledException), new[] {sender, eventArgs});
            }
        }

        private delegate void UnhandledExceptionDelegate(object sender, UnhandledExceptionEventArgs eventArgs);

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs eventArgs)
        {
            try
            {
                ConsoleOutput.Debug("IsTerminating = " + eventArgs.IsTerminating);
                ConsoleOutput.Debug("ExceptionObject = " + eventArgs.ExceptionObject);

                // A terminating exception is reported as Fatal and shown unless in non-interactive
                // mode. The application is then shut down whatever the user chooses.
                if (eventArgs.IsTerminating)
                {
                    var errorReport = GenerateErrorReport("An error has occurred.  Please contact your local SOLIDWORKS support representative for assistance.", ErrorSeverities.Fatal, eventArgs.ExceptionObject);

                    if (!NonInteractiveMode)
                    {
                        ShowReport(errorReport);
                    }

                    Application.Current.Shutdown();
                }
                else
                {
                    // Non-fatal errors are 'recoverable' because we still have useful data in RAM.  However, we don't vet our code well enough for us to recover, so
                    // we give the user a chance to continue or quit

                    var errorReport = GenerateErrorReport("A non-fatal error has occurred.  Do you want to continue?", ErrorSeverities.Major, eventArgs.ExceptionObject);

                    // In non-interactive mode, short-circuiting skips ShowReport and any
                    // non-terminating error shuts the application down. Otherwise only an explicit
                    // Quit result shuts it down.
                    if (NonInteractiveMode || ShowReport(errorReport) == ErrorReportResults.Quit)
                    {
                        Application.Current.Shutdown();
                    }

                }
            }
            catch
            {
                // If building or showing the report threw, one generic box is shown (only once,
                // and only when interactive). The finally block shuts the application down even if
                // the box itself throws.
                try
                {
                    if (!messageBoxOfDoomShown && !NonInteractiveMode)
                    {
                        messageBoxOfDoomShown = true;
                        MessageBox.Show("Fatal Error.\nSee Log file for details.", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error );
                    }
                }
                finally
                {
                    Application.Current.Shutdown();
                }
            }
        }
        #endregion

        #region DispatcherUnhandledException

        static void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs eventArgs)
        {
            VerifyAccess();

            // Exceptions that are already handled are left alone. The
            // insideHandleRecoverableException guard stops reentrant reporting when an exception
            // is raised while another is being reported, and in that case the new exception is
            // left unhandled.
            if (eventArgs.Handled)
            {
                return;
            }

            if (!insideHandleRecoverableException)
            {
                HandleRecoverableException(eventArgs.Exception);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Uses the same logic as the application-level handler, but is attached to the captured
        /// thread's Dispatcher.UnhandledException. Whichever handler runs first marks the exception
        /// handled, so the other returns early.
        /// </summary>
        static void CurrentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs eventArgs)
        {
            VerifyAccess();

            if (eventArgs.Handled)
            {
                return;
            }

            if (!insideHandleRecoverableException)
            {
                HandleRecoverableException(eventArgs.Exception);
                eventArgs.Handled = true;
            }
        }

        static void CurrentDispatcher_UnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs eventArgs)
        {
        }


        /// <summary>
        /// True only while HandleRecoverableException is running. It is read and written on the
        /// dispatcher thread, which the access checks enforce.
        /// </summary>
        private static bool insideHandleRecoverableException;

        private static void HandleRecoverableException(Exception exception)
        {
            insideHandleRecoverableException = true;

            try
            {
                var operation = ErrorReportResults.Continue;

                try
                {
                    // Looks for specific exception types beneath the exception, in this order:
                    // out-of-memory, file-load, not-implemented. The first match chooses the
                    // message and the severity, and anything else gets a generic Major report. The
                    // early returns still run the finally block below, so a Quit result still
                    // shuts the application down.
                    var outOfMemoryException = ExceptionOperations.FindExceptionTypeUnderRootException<OutOfMemoryException>(exception);

                    if (outOfMemoryException != null)
                    {
                        // Forces a full collection and waits for pending finalizers before showing
                        // the dialog, so that memory is freed for the report UI.
                        GC.Collect();
                        GC.WaitForFullGCComplete();
                        GC.WaitForPendingFinalizers();

                        operation = ShowReport(GenerateErrorReport("Insufficient memory available for this operation.", ErrorSeverities.Major, outOfMemoryException));
                        return;
                    }

                    var fileLoadException = ExceptionOperations.FindExceptionTypeUnderRootException<FileLoadException>(exception);

                    if (fileLoadException != null)
                    {
                        operation = ShowReport(GenerateErrorReport("Unable to successfully load the file '" + fileLoadException.FileName + "'.  This is usually due to another program simultaneously accessing the file.  It may also be due to a file being in an unexpected format, or due to the file being corrupted.", ErrorSeverities.Major, fileLoadException));
                        return;
                    }

                    var notImplementedException = ExceptionOperations.FindExceptionTypeUnderRootException<NotImplementedException>(exception);

                    if (notImplementedException != null)
                    {
                        operation = ShowReport(GenerateErrorReport("Sorry, this feature is not yet available in this version of this application.\nIt will be available in a future version.", ErrorSeverities.Minor, notImplementedException));
                        return;
                    }

                    operation = ShowReport(GenerateErrorReport("An error has occurred.", ErrorSeverities.Major, exception));
                }
                finally
                {
                    // Quit comes either from an assigned ErrorReporter or from ShowSimpleReport
                    // for Fatal severity. None of the reports built here is Fatal, so with the
                    // simple message box this branch never shuts the application down.
                    if (operation == ErrorReportResults.Quit)
                    {
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception reportingException)
            {
                // If reporting itself failed, the reporting exception's text is shown in a raw
                // message box whatever NonInteractiveMode says, and the application is shut down.
                // Formatting is wrapped so that a failing ToString still leaves the "Fatal Error"
                // text.
                try
                {
                    var formattedExceptionText = "Fatal Error";

                    try
                    {
                        formattedExceptionText = formattedExceptionText + "\n\n" + reportingException;
                    }
                    catch
                    {
                    }

                    MessageBox.Show(formattedExceptionText, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    Application.Current.Shutdown();
                }
            }
            finally
            {
                // Cleared on every path so that later exceptions are reported again.
                insideHandleRecoverableException = false;
            }
        }

        #endregion DispatcherUnhandledException

        private static IErrorReporter errorReporter;

        public static IErrorReporter ErrorReporter { get { return errorReporter; } set { errorReporter = value; } }

        /// <summary>
        /// In non-interactive mode, returns Continue without showing anything. Otherwise it hands
        /// the report to ErrorReporter when one is assigned and falls back to a message box.
        /// </summary>
        public static ErrorReportResults ShowReport(ErrorReport errorReport)
        {
            if (NonInteractiveMode)
            {
                return ErrorReportResults.Continue;
            }
            return errorReporter != null ? errorReporter.ShowReport(errorReport) : ShowSimpleReport(errorReport);
        }

        private static ErrorReportResults ShowSimpleReport(ErrorReport errorReport)
        {
            MessageBox.Show(errorReport.BuildText(), CommonResource.C_Error, MessageBoxButton.OK, MessageBoxImage.Error);

            // Minor and Major continue and Fatal quits. Any other severity value throws
            // ArgumentOutOfRangeException after the box has been closed.
            switch (errorReport.Severity)
            {
                case ErrorSeverities.Minor:
                    return ErrorReportResults.Continue;

                case ErrorSeverities.Major:
                    return ErrorReportResults.Continue;

                case ErrorSeverities.Fatal:
                    return ErrorReportResults.Quit;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static bool isInitialized;

        /// <summary>
        /// Repeated calls return early. The static constructor calls this before NonInteractiveMode
        /// can be set, so the first call always attaches the application handler when an
        /// Application exists. The handler is left off only if Shutdown and then Initialize are
        /// called after the flag has been set.
        /// </summary>
        public static void Initialize()
        {
            VerifyAccess();

            if (isInitialized)
            {
                return;
            }

            Dispatcher.CurrentDispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
            Dispatcher.CurrentDispatcher.UnhandledExceptionFilter += CurrentDispatcher_UnhandledExceptionFilter;
            if (Application.Current != null && !NonInteractiveMode)
            {
                Application.Current.DispatcherUnhandledException += Application_DispatcherUnhandledException;
            }
            AppDomain.CurrentDomain.UnhandledException += Thread_UnhandledException;

            isInitialized = true;
        }

        /// <summary>
        /// Reverses Initialize by detaching all four handlers, so that a later Initialize can
        /// attach them again. Removing a handler that was never attached has no effect.
        /// </summary>
        public static void Shutdown()
        {
            VerifyAccess();

            if (!isInitialized)
            {
                return;
            }

            Dispatcher.CurrentDispatcher.UnhandledException -= CurrentDispatcher_UnhandledException;
            Dispatcher.CurrentDispatcher.UnhandledExceptionFilter -= CurrentDispatcher_UnhandledExceptionFilter;
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException -= Application_DispatcherUnhandledException;
            }
            AppDomain.CurrentDomain.UnhandledException -= Thread_UnhandledException;

            isInitialized = false;
        }
    }
}
