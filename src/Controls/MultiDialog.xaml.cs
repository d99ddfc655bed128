/*
 * This WPF user control connects view-model bindings to the Windows Forms file and folder dialogs.
 * When IsOpen turns true, OnIsOpenChanged queues ShowBrowser on the dispatcher. ShowBrowser guards
 * against reentry with _showing, Browse then picks and configures a dialog from DialogType,
 * SearchString, Title, Text and the starting folder, and Close pushes the results back through
 * two-way bindings. A static map from Tag to the last folder used is shared by every instance, so
 * dialogs with the same tag start in the same folder.
 */
namespace MimeTec.Applications.VPad.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using MimeTec.Controls.MultiBrowse;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// Opens the system dialog that DialogType names when IsOpen becomes true: OpenFile, File and
    /// ChooseFile an open-file dialog, SaveFile a save-file dialog, Path and ChooseFolder a folder
    /// dialog. SearchString is the file pattern ("*.venc"; empty or "*.*" for all files), Title the
    /// caption, Tag (the view model's DialogTag) names the task so each task reopens in the folder
    /// it last used. When the dialog closes:
    /// - on OK, FullPath is the chosen file (open), the chosen file's folder (save) or the chosen
    ///   folder, and Text the chosen file or folder name;
    /// - then IsOpen is set false and Cancelled is sent to its binding source every time, even when
    ///   unchanged, because the view models act on each set of DialogCancelled.
    /// </summary>
    public partial class MultiDialog : UserControl
    {
        /// <summary>
        /// Used on its own for empty or wildcard patterns, and appended after a simple pattern; a
        /// filter that already contains '|' is passed through without it.
        /// </summary>
        private const string ALL_FILES = "All files (*.*)|*.*";
        /// <summary>
        /// Static, so it is shared by every MultiDialog in the process for its whole run; keys are
        /// tags and values are the last folder chosen.
        /// </summary>
        private static readonly Dictionary<string, string> _lastFolders = new Dictionary<string, string>();
        /// <summary>
        /// True while a system dialog is up. It blocks a second ShowBrowser, and OnIsOpenChanged
        /// queues no further open, until the first dialog closes.
        /// </summary>
        private bool _showing;

        public MultiDialog()
        {
            InitializeComponent();
        }

        #region Properties
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Browsers DialogType
        {
            get { return (Browsers)GetValue(DialogTypeProperty); }
            set { SetValue(DialogTypeProperty, value); }
        }

        public string SearchString
        {
            get { return (string)GetValue(SearchStringProperty); }
            set { SetValue(SearchStringProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string FullPath
        {
            get { return (string)GetValue(FullPathProperty); }
            set { SetValue(FullPathProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool Cancelled
        {
            get { return (bool)GetValue(CancelledProperty); }
            set { SetValue(CancelledProperty, value); }
        }
        #endregion

        #region Dialog
        private void ShowBrowser()
        {
            // The call was queued, so IsOpen may have been set false in the meantime; in that case
            // nothing opens.
            if (_showing || !IsOpen)
                return;

            string path = null;
            string name = null;
            bool ok = false;
            _showing = true;

            try
            {
                ok = Browse(out path, out name);
            }
            finally
            {
                // Runs even when Browse throws. ok is then still false, so Close reports a cancel
                // and resets IsOpen, and the exception still propagates.
                _showing = false;
                Close(ok, path, name);
            }
        }

        private bool Browse(out string path, out string name)
        {
            path = null;
            name = null;
            // The owner makes the system dialog modal to this control's window; it is null when
            // there is no window or the window has no handle yet.
            Forms.IWin32Window owner = GetOwner();

            switch (DialogType)
            {
                // Three browse kinds open the same open-file dialog.
                case Browsers.OpenFile:
                case Browsers.File:
                case Browsers.ChooseFile:
                    using (Forms.OpenFileDialog dialog = new Forms.OpenFileDialog())
                    {
                        dialog.Filter = BuildFilter();
                        dialog.Title = Title ?? string.Empty;
                        dialog.InitialDirectory = StartFolder();
                        // Text seeds the file name box, so a name chosen earlier is offered again.
                        dialog.FileName = Text ?? string.Empty;
                        // Only an existing file can be confirmed.
                        dialog.CheckFileExists = true;
                        dialog.Multiselect = false;

                        if (dialog.ShowDialog(owner) != Forms.DialogResult.OK)
                            return false;

                        path = dialog.FileName;
                        name = Path.GetFileName(dialog.FileName);
                        // FullPath gets the whole file path here, unlike SaveFile, which returns
                        // only the folder.
                        Remember(Path.GetDirectoryName(dialog.FileName));
                        return true;
                    }
                case Browsers.SaveFile:
                    using (Forms.SaveFileDialog dialog = new Forms.SaveFileDialog())
                    {
                        dialog.Filter = BuildFilter();
                        // For example, SearchString "*.venc" gives DefaultExt "venc", which
                        // AddExtension appends when the typed name has no extension.
                        dialog.DefaultExt = DefaultExtension();
                        dialog.AddExtension = true;
                        // Asks before an existing file is replaced.
                        dialog.OverwritePrompt = true;
                        dialog.Title = Title ?? string.Empty;
                        dialog.InitialDirectory = StartFolder();
                        dialog.FileName = Text ?? string.Empty;

                        if (dialog.ShowDialog(owner) != Forms.DialogResult.OK)
                            return false;

                        // The save dialog hands back the folder and the name apart; the view model
                        // joins them.
                        path = Path.GetDirectoryName(dialog.FileName);
                        name = Path.GetFileName(dialog.FileName);
                        Remember(path);
                        return true;
                    }
                case Browsers.Path:
                case Browsers.ChooseFolder:
                    using (Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog())
                    {
                        dialog.Description = Title ?? string.Empty;
                        // May be empty, and then the folder dialog starts from its own default.
                        dialog.SelectedPath = StartFolder();
                        dialog.ShowNewFolderButton = true;

                        // An OK with no selected path is treated as a cancel.
                        if (dialog.ShowDialog(owner) != Forms.DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
                            return false;

                        path = dialog.SelectedPath;
                        // Trailing separators are trimmed first because GetFileName returns empty
                        // for a path ending in one. "C:\Data\Keys\" gives "Keys", while a drive
                        // root "C:\" becomes "C:" and yields an empty name.
                        name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                        Remember(path);
                        return true;
                    }
                default:
                    // None, or any value not listed, opens nothing and closes as a cancel.
                    return false;
            }
        }

        /// <summary>
        /// The path and name go first, so the view model reads them when Cancelled arrives.
        /// </summary>
        private void Close(bool ok, string path, string name)
        {
            // On cancel, FullPath and Text keep their previous values.
            if (ok)
            {
                Push(FullPathProperty, path);
                Push(TextProperty, name);
            }

            // SetCurrentValue keeps the IsOpen binding so false flows back to its source; the
            // change handler does nothing for false.
            SetCurrentValue(IsOpenProperty, false);
            Push(CancelledProperty, !ok);
        }
        #endregion

        #region Helpers
        private void Push(DependencyProperty property, object value)
        {
            Push(this, property, value);
        }

        /// <summary>
        /// Sets the value; when it is unchanged the binding source is updated anyway, so the view
        /// model hears of it every time (KeyDialog uses it too).
        /// </summary>
        internal static void Push(DependencyObject target, DependencyProperty property, object value)
        {
            // Equals compares boxed values and nulls by value, so false matches false and equal
            // strings match. Setting an equal value raises no change, so without this branch a
            // two-way binding would not write back.
            if (Equals(target.GetValue(property), value))
            {
                BindingExpression binding = BindingOperations.GetBindingExpression(target, property);

                // A property with no binding keeps its value and nothing is sent.
                if (binding != null)
                    binding.UpdateSource();
            }
            else
            {
                target.SetCurrentValue(property, value);
            }
        }

        private string BuildFilter()
        {
            string pattern = SearchString;

            // Null, blank, "*" and "*.*" all mean every file.
            if (string.IsNullOrWhiteSpace(pattern) || pattern == "*" || pattern == "*.*")
                return ALL_FILES;

            // A complete filter ("Keys|*.vkey") is used as it is.
            if (pattern.Contains("|"))
                return pattern;

            // For example, "*.venc" gives "*.venc|*.venc|All files (*.*)|*.*": the pattern serves
            // as both label and filter, with all files as a second choice.
            return pattern + "|" + pattern + "|" + ALL_FILES;
        }

        private string DefaultExtension()
        {
            string pattern = SearchString ?? string.Empty;

            // Only a single plain extension qualifies. "*.venc" gives "venc", while "*.*",
            // "*.a;*.b" and "*." give empty, and then no default extension is added.
            if (pattern.StartsWith("*.", StringComparison.Ordinal) && pattern.Length > 2 &&
                pattern.IndexOfAny(new[] { '*', '?', ';', '|' }, 2) < 0)
                return pattern.Substring(2);

            return string.Empty;
        }

        private string StartFolder()
        {
            string folder;
            string tag = Tag as string;

            // The start folder is chosen in order: the tag's remembered folder if it still exists,
            // then FullPath as a folder, then the folder of FullPath as a file, otherwise empty.
            if (!string.IsNullOrEmpty(tag) && _lastFolders.TryGetValue(tag, out folder) && Directory.Exists(folder))
                return folder;

            string full = FullPath;

            if (Directory.Exists(full))
                return full;

            if (File.Exists(full))
                return Path.GetDirectoryName(full);

            return string.Empty;
        }

        private void Remember(string folder)
        {
            string tag = Tag as string;

            // Without a tag nothing is remembered, and the next opening falls back to FullPath.
            if (!string.IsNullOrEmpty(tag) && !string.IsNullOrEmpty(folder))
                _lastFolders[tag] = folder;
        }

        private Forms.IWin32Window GetOwner()
        {
            Window window = Window.GetWindow(this);

            if (window == null)
                return null;

            // The handle is zero until the window's native window exists, so such a window gives
            // no owner.
            IntPtr handle = new WindowInteropHelper(window).Handle;
            return handle == IntPtr.Zero ? null : new OwnerWindow(handle);
        }

        /// <summary>
        /// A minimal IWin32Window wrapper that lets a WPF window handle own a Windows Forms dialog.
        /// </summary>
        private sealed class OwnerWindow : Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }

        /// <summary>
        /// The dialog opens after the command that set IsOpen has finished, not inside the binding
        /// update.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiDialog dialog = (MultiDialog)d;

            // The _showing check queues no second open while a dialog is already up. A false value
            // needs no work here, because a queued ShowBrowser checks IsOpen again before opening.
            if ((bool)e.NewValue && !dialog._showing)
                dialog.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(dialog.ShowBrowser));
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register
        (
            "IsOpen",
            typeof(bool),
            typeof(MultiDialog),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged)
        );

        public static readonly DependencyProperty DialogTypeProperty =
        DependencyProperty.Register
        (
            "DialogType",
            typeof(Browsers),
            typeof(MultiDialog),
            new PropertyMetadata(Browsers.None)
        );

        /// <summary>
        /// The default "*.*" means all files.
        /// </summary>
        public static readonly DependencyProperty SearchStringProperty =
        DependencyProperty.Register
        (
            "SearchString",
            typeof(string),
            typeof(MultiDialog),
            new PropertyMetadata("*.*")
        );

        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register
        (
            "Title",
            typeof(string),
            typeof(MultiDialog),
            new PropertyMetadata(string.Empty)
        );

        /// <summary>
        /// FullPath and Text bind two-way by default, so the values from Close reach the view model
        /// without Mode being set on the binding.
        /// </summary>
        public static readonly DependencyProperty FullPathProperty =
        DependencyProperty.Register
        (
            "FullPath",
            typeof(string),
            typeof(MultiDialog),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register
        (
            "Text",
            typeof(string),
            typeof(MultiDialog),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );

        public static readonly DependencyProperty CancelledProperty =
        DependencyProperty.Register
        (
            "Cancelled",
            typeof(bool),
            typeof(MultiDialog),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
        );
        #endregion
    }
}
