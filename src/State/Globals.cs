/*
 * Holds the application's shared constants: site links, date format patterns, key and profile size
 * limits, user-facing error texts, file extensions with the search patterns and file names built
 * from them, and folder names. Most members are compile-time constants, so their values are copied
 * into the code that uses them at build time. The two byte arrays are static fields instead,
 * shared and writable by any code in the assembly.
 */
namespace MimeTec.Applications.VPad.State
{
    /// <summary>
    /// Contains string literals.
    /// </summary>
    internal static class Globals
    {
        internal const string SITE_MAIN = "http://www.publisher.example";
        internal const string SITE_VPAD = "http://www.publisher.example/vpad/";
        /// <summary>
        /// Day, month and two-digit year separated by slashes, in a fixed order whatever the user's
        /// regional settings; the second pattern adds a 24-hour time.
        /// </summary>
        internal const string FORMAT_DATE = "dd/MM/yy";
        internal const string FORMAT_DATETIME = "dd/MM/yy HH:mm:ss";

        /// <summary>
        /// the maximum allowable size of a key is 16 kb.
        /// </summary>
        internal const int DEFAULT_KEY_MAXIMUM_SIZE = 16 * 1024;

        /// <summary>
        /// the minimum allowable size of a key is one byte.
        /// </summary>
        internal const int DEFAULT_KEY_MINIMUM_SIZE = 1;

        /// <summary>
        /// 4 kb
        /// </summary>
        internal const int DEFAULT_PROFILE_SUGGESTED_MINIMUM = 4096;

        //error strings
        internal const string ERROR_HEADER = "A Problem has Occurred..";
        /// <summary>
        /// Each of these texts reports a recovery that has already taken place, so none of them
        /// asks the user to make a decision.
        /// </summary>
        internal const string ERROR_DECRYPTION = "An internal file could not be decrypted. The recovery system was engaged and the file was re-created. Some settings may have changed.";
        internal const string ERROR_EXCRYPTION = "An internal file could not be encrypted. The recovery system was engaged and the file was re-created. Some settings may have changed.";
        internal const string ERROR_LOGLOST = "The log file encryption has failed. The log has been re-created and the encrypt log file setting has been turned off.";
        internal const string ERROR_PROFILELOST = "The key database was lost because of an internal error or forced shutdown. The recovery system was engaged and the file was re-created. Some settings may have changed.";
        internal const string ERROR_SETTINGSLOST = "The settings file was lost because of an internal error or forced shutdown. The recovery system was engaged and the file was re-created. Some settings may have changed.";
        /// <summary>
        /// ExceptionManager passes this text to FastExit as the logged message for critical
        /// exceptions; the title and header below are used for the dialog shown before that.
        /// </summary>
        internal const string ERROR_FATAL_EXCEPTION = "MimeTec.Applications.VPad encountered a fatal exception and the process was terminated. Details can be found on the error.log file.";
        internal const string ERROR_FATAL_TITLE = "Program is Shutting Down";
        internal const string ERROR_FATAL_HEADER = "MimeTec.Applications.VPad needs to Restart because of an error..";

        //path loading error
        internal const string ERROR_PATH_LOADING_TITLE = "The application can not continue because of directory permissions failure.";
        internal const string ERROR_PATH_LOADING_FAILURE = "The base directories could not be created. You may not have the privilges required to run or install this software on this computer.";
        /// <summary>
        /// Ends with a colon and a space so that a directory path can be appended after it.
        /// </summary>
        internal const string ERROR_PATH_LOADING_DETAILS = "Bad Permissions. Check your credentials and directory permissions for directory: ";

        internal const string ERROR_PROFILE_CORRUPTED = "The Key is corrupt and could not be retrieved.";
        internal const string ERROR_PROFILE_EXPORT_UNPACK_FAILED = "The Exported Keys are corrupt and could not be loaded.";
        internal const string ERROR_PROFILE_IMPORT_UNPACK_FAILED = "The Imported Keys are corrupt and could not be loaded.";
        
        //file extensions
        internal const string EXTENSION_ENCRYPTED_FILE = ".venc";
        /// <summary>
        /// Each extension includes its leading dot, so joining it to a name gives a complete file
        /// name such as license.lic.
        /// </summary>
        internal const string EXTENSION_KEY_FILE = ".vkey";
        internal const string EXTENSION_LICENSE_FILE = ".lic";

        //search filters
        internal const string EXTENSION_SEARCH_ENCRYPTED = "*" + EXTENSION_ENCRYPTED_FILE;
        /// <summary>
        /// These evaluate to *.venc and *.vkey; *.* matches every file name that contains a dot.
        /// </summary>
        internal const string EXTENSION_SEARCH_KEY = "*" + EXTENSION_KEY_FILE;
        internal const string EXTENSION_SEARCH_ALL = "*" + ".*";

        //file names
        internal const string FILENAME_LICENSE = "license" + EXTENSION_LICENSE_FILE;
        /// <summary>
        /// The resulting names are vpad.log, keys.vpfl and state.prp.
        /// </summary>
        internal const string FILENAME_LOGFILE = "vpad" + ".log";
        internal const string FILENAME_KEY_STORE = "keys" + ".vpfl";
        internal const string FILENAME_PROPERTY_STORE = "state" + ".prp";

        //static initalization code
        internal const string CODE = "UNLOCKED 6543210";
        internal const int MINIMUM_PASSWORD_LENGTH = 6;

        //entropy for DPAPI
        internal static byte[] PDKS = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        internal static byte[] PDPS = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #region folder names

        /// <summary>
        /// The folder names end in a backslash, so a file name can be appended directly: Storage\
        /// followed by keys.vpfl gives Storage\keys.vpfl.
        /// </summary>
        internal const string PATH_APPNAME = "Vpad";
        internal const string PATH_EXPORTED_KEY_DIRECTORY = @"Exports\";
        internal const string PATH_IMPORTED_KEY_DIRECTORY = @"Imports\";
        internal const string PATH_STORAGE_DIRECTORY = @"Storage\";
        internal const string PATH_HELP_DIRECTORY = @"Help\";

        #endregion
    }
}
