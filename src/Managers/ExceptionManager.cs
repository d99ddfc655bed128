/*
 * Handles exceptions that reach the WPF dispatcher unhandled. GetExceptionTier sorts each
 * exception into a tier by its type. OnDispatcherUnhandledException logs the exception and, for
 * the critical tier only, shows a modal dialog built from GetTraceDetails and then ends the
 * process through FastExit. Every other tier is marked handled, so the application keeps running
 * after logging. FastExit picks the exit code from whether an exception is passed, and
 * GetTraceDetails turns an exception into a readable report of several sections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using MimeTec.Applications.VPad.State;

namespace MimeTec.Applications.VPad.Managers
{
    /// <summary>
    /// Contains methods for handling exceptions.
    /// </summary>
    internal static class ExceptionManager
    {
        /// <summary>
        /// Exit codes that FastExit passes to Environment.Exit: 1 when only a message is given, 2
        /// when an exception is given.
        /// </summary>
        private const int EXIT_SUCCESS = 0;
        private const int EXIT_CONDITIONAL = 1;
        private const int EXIT_EXCEPTION = 2;

        /// <summary>
        /// Handles app domain wide exceptions, specific exceptions are handled in code where they are generated.
        /// </summary>
        internal static void OnDispatcherUnhandledException(Object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            switch (GetExceptionTier(ex))
            {
                // Critical exceptions are left unhandled and logged with the full trace text. The
                // dialog blocks until it is closed, and FastExit then ends the process with code
                // 2, so the break below is reached only if exiting fails.
                case ExceptionTierEnum.Critical:
                    //program should be shutdown
                    e.Handled = false;
                    Logger.Message(ex, GetTraceDetails(ex));
                    ExceptionDialog dialog = new ExceptionDialog(Globals.ERROR_FATAL_TITLE, Globals.ERROR_FATAL_HEADER, GetTraceDetails(ex));
                    dialog.ShowDialog();
                    FastExit(Globals.ERROR_FATAL_EXCEPTION, ex);
                    break;
                case ExceptionTierEnum.Error:
                    //handle in showdialog or on the UI level
                    Logger.Message(ex);
                    // Marking the exception handled stops WPF from treating it as fatal, so the UI
                    // carries on after it is logged.
                    e.Handled = true;
                    break;
                case ExceptionTierEnum.Caution:
                    //handle caution exceptions
                    Logger.Message(ex);
                    e.Handled = true;
                    break;
                case ExceptionTierEnum.Information:
                default:
                    //uncategorized
                    Logger.Message(ex);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Maps exceptions to different error tiers.
        /// </summary>
        internal static ExceptionTierEnum GetExceptionTier(System.Exception ex)
        {
            //critical
            if (ex is OutOfMemoryException || ex is AppDomainUnloadedException || ex is BadImageFormatException ||
                ex is CannotUnloadAppDomainException || ex is InvalidProgramException)
            {
                // The checks use "is", so derived types match too: InsufficientMemoryException
                // derives from OutOfMemoryException and is also critical.
                return ExceptionTierEnum.Critical;
            }
            //error
            else if (ex is AsynchronousOperationException || ex is CryptoException || ex is CryptoKeyCreateException ||
                ex is GeneralSecurityException || ex is InSufficientPermissionsException || ex is ProfileExportException)
            {
                return ExceptionTierEnum.Error;
            }
            //caution
            else if (ex is System.IO.DirectoryNotFoundException || ex is System.IO.DriveNotFoundException || ex is System.IO.EndOfStreamException ||
                ex is System.IO.FileLoadException || ex is System.IO.FileNotFoundException || ex is System.IO.PathTooLongException)
            {
                return ExceptionTierEnum.Caution;
            }
            //uncategorized
            else
            {
                // A null exception fails every test and lands here, as does any type not listed,
                // such as a plain IOException.
                return ExceptionTierEnum.Information;
            }
        }

        /// <summary>
        /// Stops process when an exception has occured.
        /// </summary>
        internal static void FastExit(String Message, Exception Error = null)
        {
            // Any exception thrown while logging or exiting is swallowed, and FastExit then
            // returns normally to its caller.
            try
            {
                // With an exception, both the exception and the message are logged and the code is
                // 2; without one, only the message is logged and the code is 1.
                if (Error != null)
                {
                    Logger.Message(Error, Message);
                    Environment.Exit(EXIT_EXCEPTION);
                }
                else
                {
                    Logger.Message(Message);
                    Environment.Exit(EXIT_CONDITIONAL);
                }
            }
            catch
            {
                //unable to handle crash
            }
        }

        /// <summary>
        /// Returns information about a stack frame.
        /// </summary>
        internal static string GetTraceDetails(Exception error)
        {
            // A null exception gives an empty report rather than a throw.
            if (error == null)
            {
                return string.Empty;
            }

            string NewLine = Environment.NewLine;
            string Message = "Exception Details" + NewLine;
            Message = Message + "========================" + NewLine;
            Message = Message + "Error Name: " + error.Message + NewLine;
            // The time is taken when the report is built, and the invariant culture keeps its
            // format the same whatever the user's locale.
            Message = Message + "Fault Time: " + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) + NewLine;

            // Each frame adds one Calling Method line, innermost first, showing the method
            // signature from GetMethod.
            StackTrace trace = new StackTrace(error);
            if (trace != null)
            {
                StackFrame[] frames = trace.GetFrames();
                if (frames != null && frames.Length > 0)
                {
                    Message += NewLine;
                    Message = Message + "Stack Frame Details" + NewLine;
                    Message = Message + "========================" + NewLine;
                    foreach (StackFrame frame in frames)
                    {
                        Message += "Calling Method: " + frame.GetMethod() + NewLine;
                    }
                }
            }
            if (error.StackTrace != null)
            {
                Message += NewLine;
                Message = Message + "Exception Stack Trace" + NewLine;
                Message = Message + "========================" + NewLine;
                // Every line after the first gets a " Trace->" prefix; the first line has none,
                // and only CR LF breaks are rewritten.
                Message += error.StackTrace.Replace("\r\n", NewLine + " Trace->");
            }
            return Message;
        }
    }
}
