/*
 * Installs process-wide handlers for exceptions that escape the UI dispatcher, other threads and
 * unobserved tasks, and funnels all three into one reporting routine. Initialize reads
 * Application.Current, so it must run once an Application exists; a failure while registering is
 * only logged. Each report is written to the log as a multi-line entry and then shown to the user
 * as a generic error box. A shared flag lets only one report show a dialog at a time, so
 * exceptions raised while one is open are logged without a second dialog.
 */
using System;
using System.Windows;
using Document_Viewer;
using Microsoft.Win32;

namespace DocumentOprations.Services
{
    public sealed class ApplicationErrorHandler
    {
        private static readonly LogGenerator _logger = new LogGenerator("AppErrorHandler");
        /// <summary>
        /// Holds 0 or 1 rather than a bool because Interlocked.Exchange needs an int; 1 means a
        /// report is being shown.
        /// </summary>
        private static int _isHandlingError = 0;

        public static void Initialize()
        {
            try
            {
                // Handle UI thread exceptions
                System.Windows.Application.Current.DispatcherUnhandledException += (sender, e) =>
                {
                    HandleUnhandledException("UI Thread", e.Exception);
                    e.Handled = true; // Prevent app crash; continue running
                };

                // Handle background thread exceptions
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    // ExceptionObject is typed object and can hold a non-Exception value; the cast
                    // then gives null, which FormatException turns into a short null message.
                    var ex = e.ExceptionObject as Exception;
                    HandleUnhandledException("Background Thread", ex);
                };

                // Handle task scheduler exceptions
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    HandleUnhandledException("Task Scheduler", e.Exception);
                    // Marking the exception observed keeps the runtime from treating it as
                    // unhandled when the task is collected.
                    e.SetObserved();
                };

                _logger.WriteLog("[INIT] Global exception handlers registered");
            }
            catch (Exception ex)
            {
                _logger.WriteLog($"[CRITICAL] Failed to initialize error handler: {ex.Message}");
            }
        }

        private static void HandleUnhandledException(string context, Exception exception)
        {
            // The flag blocks a second report while one is in progress, for example when
            // MessageBox.Show pumps messages and another exception arrives; that exception is
            // only logged. It is set atomically, so calls from other threads cannot overlap.
            if (System.Threading.Interlocked.Exchange(ref _isHandlingError, 1) == 1)
            {
                // A blocked report still gets its full log entry; only the dialog is skipped.
                _logger.WriteLog(FormatException(context, exception));
                return;
            }

            try
            {
                try
                {
                    string errorMessage = FormatException(context, exception);
                    _logger.WriteLog(errorMessage);

                    // Show error to user (safely)
                    try
                    {
                        // Shown after logging so the details are written before the modal box
                        // waits for the user; a failure to show it is swallowed.
                        MessageBox.Show(
                            "An unexpected error occurred. The application will attempt to continue.\n\nPlease check the log files for details.",
                            "Application Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        _logger.WriteLog($"[CRITICAL] Error in exception handler: {ex.Message}");
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // Reset in finally so a failure inside the report cannot leave the flag at 1 and
                // silence every later dialog.
                _isHandlingError = 0;
            }
        }

        private static string FormatException(string context, Exception exception)
        {
            if (exception == null)
                return $"[{context}] Unhandled null exception";

            // Example: a NullReferenceException on the UI thread gives six CRLF-separated lines
            // headed "[UNHANDLED] Context: UI Thread"; of the inner exception only its message is
            // kept.
            return $"[UNHANDLED] Context: {context}\r\n" +
                   $"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\r\n" +
                   $"Exception Type: {exception.GetType().FullName}\r\n" +
                   $"Message: {exception.Message}\r\n" +
                   $"StackTrace: {exception.StackTrace}\r\n" +
                   $"Inner Exception: {(exception.InnerException != null ? exception.InnerException.Message : "None")}";
        }
    }
}
