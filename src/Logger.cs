/*
 * Keeps a single text log file whose path and running state are static properties shared by all
 * callers. Start or Create writes a timed header, and entries are written only while IsLogging
 * sees the file present and the state Running; each Message overload is further gated by its own
 * flag and builds a timestamped block that AppendLog adds by rewriting the whole file. Most file
 * changes run under one lock object, and exceptions are caught and dropped, so failures leave the
 * log silently stopped or unchanged.
 */
#region Imported Namespace(s)
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MimeTec.Applications.VPad.Utilities;
#endregion

namespace MimeTec.Applications.VPad
{
    internal static class Logger
    {
        #region Private Data
        private static string NEWLINE = Environment.NewLine;
        private static string HEADER_OPEN = "#####################  V-PAD LOG: ";
        private static string HEADER_CLOSE = "  #####################";
        /// <summary>
        /// Shared lock for state changes and file writes; C# locks are reentrant, so Clear and
        /// Start can call Delete while holding it.
        /// </summary>
        private static readonly object SyncRoot = new object();
        #endregion

        #region Internal Properties
        internal static string LogPath { get; set; }
        /// <summary>
        /// Only Running lets IsLogging return true; Pause and Stop both block writes.
        /// </summary>
        internal static LogStates LogState { get; set; }
        internal static bool LogDetail { get; set; }
        internal static bool LogEnt { get; set; }
        internal static bool LogError { get; set; }
        /// <summary>
        /// Adds the stack trace, or the caller's details instead, to exception entries.
        /// </summary>
        internal static bool LogTrace { get; set; }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Recreates the log with a fresh header and restores the previous state; if the file still
        /// exists after deleting, logging is left Stopped.
        /// </summary>
        internal static void Clear()
        {
            try
            {
                lock (SyncRoot)
                {
                    // Saved because Delete calls Stop, which would otherwise leave the log stopped
                    // after recreation.
                    LogStates state = LogState;
                    Logger.Delete();
                    if (!File.Exists(Logger.LogPath))
                    {
                        Logger.Create(Logger.LogPath);
                        LogState = state;
                        return;
                    }
                    LogState = LogStates.Stopped;
                }
            }
            catch
            {
                LogState = LogStates.Stopped;
            }
        }

        internal static void Create(string FilePath)
        {
            LogPath = FilePath;
            // Header is the open marker, the time as day/month/two-digit year with a 24-hour
            // clock, the close marker and three newlines.
            string data = HEADER_OPEN + DateTime.Now.ToString("dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture) + HEADER_CLOSE + NEWLINE + NEWLINE + NEWLINE;
            if (File.Exists(FilePath))
            {
                // Delete works on LogPath, which is why LogPath is set first; it also sets
                // Stopped, so Create leaves the state Stopped.
                Logger.Delete();
            }
            try
            {
                using (StreamWriter writer = File.CreateText(FilePath))
                {
                    writer.Write(data);
                }
            }
            catch
            {
            }
        }

        internal static void Delete()
        {
            try
            {
                lock (SyncRoot)
                {
                    Logger.Stop();
                    if (File.Exists(Logger.LogPath))
                    {
                        File.Delete(Logger.LogPath);
                    }
                }
            }
            catch
            {
            }
        }

        internal static void Pause()
        {
            lock (SyncRoot)
            {
                LogState = LogStates.Paused;
            }
        }

        /// <summary>
        /// Creates the file if needed and returns true once the state is Running; any exception
        /// sets Stopped and returns false.
        /// </summary>
        internal static bool Start(string FilePath)
        {
            LogPath = FilePath;
            try
            {
                lock (SyncRoot)
                {
                    if (!File.Exists(Logger.LogPath))
                    {
                        Logger.Create(Logger.LogPath);
                    }

                    FileInfo info = new FileInfo(FilePath);
                    // A file under 8 bytes is treated as damaged and replaced with a fresh header,
                    // which alone is far longer.
                    if (info.Length < 8)
                    {
                        Logger.Delete();
                        // Delete has just set Stopped, so the Running assignment below must come
                        // after this.
                        Logger.Create(Logger.LogPath);
                    }
                    LogState = LogStates.Running;
                    return true;
                }
            }
            catch
            {
                LogState = LogStates.Stopped;
            }

            return false;
        }

        internal static void Stop()
        {
            try
            {
                lock (SyncRoot)
                {
                    LogState = LogStates.Stopped;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads every line, adds Data as one more element and writes all lines back, so each entry
        /// costs a full rewrite and gains a trailing newline from WriteAllLines.
        /// </summary>
        private static void AppendLog(string Data)
        {
            if (File.Exists(Logger.LogPath))
            {
                try
                {
                    lock (SyncRoot)
                    {
                        string[] contents = File.ReadAllLines(Logger.LogPath);
                        List<string> list = new List<string>();
                        list.AddRange(contents);
                        list.Insert(list.Count, Data);
                        File.WriteAllLines(Logger.LogPath, list.ToArray());
                    }
                }
                catch
                {
                }
            }
        }

        internal static void Message(string Name, EntResult Data)
        {
            if (Logger.IsLogging())
            {
                if (Logger.LogEnt)
                {
                    if (Data != null)
                    {
                        string s = "ENT Results for Profile Name: " + Name + Logger.NEWLINE;
                        // Score scales entropy against its 8-bit maximum: 7.6 bits per character
                        // gives 7.6 / 8 * 100 = 95.
                        s = (s + "Score: " + (Data.Entropy / 8d * 100d).ToString(CultureInfo.InvariantCulture) + " (" + Data.Entropy.ToString(CultureInfo.InvariantCulture) + " bits per character) with " + Data.NumberOfSamples.ToString(CultureInfo.InvariantCulture) + " samples") + Logger.NEWLINE;
                        s = (s + "Chi Square Distribution: " + Data.ChiSquare.ToString(CultureInfo.InvariantCulture) + " randomly exceeded: " + Data.ChiProbability.ToString(CultureInfo.InvariantCulture) + " of the time") + Logger.NEWLINE;
                        s = s + "Serial Correlation Coefficient: " + Data.SerialCorrelation.ToString(CultureInfo.InvariantCulture) + Logger.NEWLINE;
                        s = s + "Available Optimum Compression: " + Data.OptimumCompressionReductionPct.ToString(CultureInfo.InvariantCulture) + Logger.NEWLINE;
                        s = s + "Arithmetic Mean Value: " + Data.Mean.ToString(CultureInfo.InvariantCulture) + " (127.5 = Random)" + Logger.NEWLINE;
                        s = s + "Monte Carlo value for Pi: " + Data.MonteCarloPiCalc.ToString(CultureInfo.InvariantCulture) + " (error " + Data.MonteCarloErrorPct.ToString(CultureInfo.InvariantCulture) + ")" + Logger.NEWLINE;
                        Logger.AppendLog(s);
                    }
                }
            }
        }

        internal static void Message(Exception Error, string Details = "")
        {
            if (Logger.IsLogging())
            {
                if (Logger.LogError)
                {
                    if (Error != null)
                    {
                        // The bracket holds Error.Message, not the exception's type name.
                        string str = DateTime.Now.ToString("dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture) + "  Exception Type [" + Error.Message + "]" + Logger.NEWLINE;
                        if ((Error.InnerException != null) && (Error.InnerException.Message != null))
                        {
                            str = str + string.Format(CultureInfo.InvariantCulture, "Exception Details  :{0}", Error.InnerException.Message) + Logger.NEWLINE;
                        }
                        if (Logger.LogTrace && (Error.StackTrace != null))
                        {
                            // When trace logging is on, non-empty Details replace the stack trace
                            // rather than adding to it.
                            if (!string.IsNullOrEmpty(Details))
                            {
                                str = str + Details + Logger.NEWLINE;
                            }
                            else
                            {
                                str = str + string.Format(CultureInfo.InvariantCulture, "Exception StackTrace  :{0}", Error.StackTrace) + Logger.NEWLINE;
                            }
                        }
                        Logger.AppendLog(str);
                    }
                }
            }
        }

        internal static void Message(string Data)
        {
            if (Logger.IsLogging())
            {
                if (Logger.LogDetail)
                {
                    if (!string.IsNullOrEmpty(Data))
                    {
                        // The entry ends with NEWLINE and WriteAllLines adds another, leaving a
                        // blank line after each detail entry.
                        Logger.AppendLog(DateTime.Now.ToString("dd/MM/yy HH:mm:ss", CultureInfo.InvariantCulture) + " : " + Data + Logger.NEWLINE);
                    }
                }
            }
        }

        /// <summary>
        /// Needs both an existing file at LogPath and the Running state; File.Exists returns false
        /// for a null path.
        /// </summary>
        internal static bool IsLogging()
        {
            if (!File.Exists(Logger.LogPath))
            {
                return false;
            }
            if (LogState != LogStates.Running)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the raw file bytes, or null if the file is missing or cannot be read.
        /// </summary>
        internal static byte[] ReadBytes()
        {
            if (File.Exists(Logger.LogPath))
            {
                try
                {
                    return File.ReadAllBytes(Logger.LogPath);
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// LineNumber is a zero-based index; a value equal to the line count or negative throws
        /// inside the try, so it also returns null.
        /// </summary>
        internal static string ReadLine(int LineNumber)
        {
            if (File.Exists(Logger.LogPath))
            {
                try
                {
                    string[] contents = File.ReadAllLines(Logger.LogPath);
                    if (contents != null)
                    {
                        if (contents.Length >= LineNumber)
                        {
                            return contents[LineNumber];
                        }
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        internal static string[] ReadLines()
        {
            if (File.Exists(Logger.LogPath))
            {
                try
                {
                    return File.ReadAllLines(Logger.LogPath);
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the other readers, returns an empty string rather than null on a missing or
        /// unreadable file.
        /// </summary>
        internal static string Read()
        {
            if (File.Exists(Logger.LogPath))
            {
                try
                {
                    return File.ReadAllText(Logger.LogPath);
                }
                catch
                {
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Appends Data as-is, with no timestamp, no added newline and no flag check, only the
        /// Running state.
        /// </summary>
        internal static void Write(string Data)
        {
            if (!string.IsNullOrEmpty(Data))
            {
                if (Logger.IsLogging())
                {
                    try
                    {
                        lock (SyncRoot)
                        {
                            using (StreamWriter writer = File.AppendText(Logger.LogPath))
                            {
                                writer.Write(Data);
                                writer.Flush();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion
    }

}
