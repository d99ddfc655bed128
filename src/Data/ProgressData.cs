/*
 * Holds the state of a progress display as bindable properties: animation flags, header, block
 * count, key name, completion time, a value against a maximum, and a visibility. Each setter
 * stores its value and raises PropertyChanged with the property's name. Reset returns most of
 * these fields to their starting values.
 */
#region

using System.ComponentModel;
using System.Windows;

#endregion

namespace MimeTec.Applications.VPad.Data
{
    public class ProgressData : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Each setter passes its own name
        /// as a string literal, so renaming a property means changing that literal too.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region Variables

        private bool _animateFlyOff;
        private bool _animateFlyOut;
        private bool _animateLayout;
        private string _progressBlockCount = string.Empty;
        private string _progressHeader = string.Empty;
        /// <summary>
        /// ProgressMaximum starts at 100, and Reset restores that value.
        /// </summary>
        private long _progressMaximum = 100;
        private string _progressCompletionTime = string.Empty;
        private string _progressKeyName = string.Empty;
        private long _progressValue;
        /// <summary>
        /// Starts as Hidden. Reset does not change it, so visibility is handled apart from the
        /// other progress fields.
        /// </summary>
        private Visibility _controlVisibility = Visibility.Hidden;

        #endregion

        #region Properties

        public bool AnimateFlyOff
        {
            get { return _animateFlyOff; }
            set { _animateFlyOff = value; OnPropertyChanged("AnimateFlyOff"); }
        }
        public bool AnimateFlyOut
        {
            get { return _animateFlyOut; }
            set { _animateFlyOut = value; OnPropertyChanged("AnimateFlyOut"); }
        }
        public bool AnimateLayout
        {
            get { return _animateLayout; }
            set { _animateLayout = value; OnPropertyChanged("AnimateLayout"); }
        }
        public string ProgressBlockCount
        {
            get { return _progressBlockCount; }
            set { _progressBlockCount = value; OnPropertyChanged("ProgressBlockCount"); }
        }
        public string ProgressHeader
        {
            get { return _progressHeader; }
            set { _progressHeader = value; OnPropertyChanged("ProgressHeader"); }
        }
        public long ProgressMaximum
        {
            get { return _progressMaximum; }
            set { _progressMaximum = value; OnPropertyChanged("ProgressMaximum"); }
        }
        public string ProgressCompletionTime
        {
            get { return _progressCompletionTime; }
            set { _progressCompletionTime = value; OnPropertyChanged("ProgressCompletionTime"); }
        }
        public string ProgressKeyName
        {
            get { return _progressKeyName; }
            set { _progressKeyName = value; OnPropertyChanged("ProgressKeyName"); }
        }
        public long ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; OnPropertyChanged("ProgressValue"); }
        }
        public Visibility ControlVisibility
        {
            get { return _controlVisibility; }
            // Unlike the other setters, this one raises PropertyChanged only when the value
            // actually changes.
            set { if (_controlVisibility != value) { _controlVisibility = value; OnPropertyChanged("ControlVisibility"); } }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Restores every field except ControlVisibility to its initial value. Each assignment goes
        /// through its setter, so nine PropertyChanged events fire even for fields already at their
        /// defaults.
        /// </summary>
        public void Reset()
        {
            AnimateFlyOff = false;
            AnimateFlyOut = false;
            AnimateLayout = false;
            ProgressBlockCount = string.Empty;
            ProgressHeader = string.Empty;
            ProgressMaximum = 100;
            ProgressCompletionTime = string.Empty;
            ProgressKeyName = string.Empty;
            ProgressValue = 0;
        }

        #endregion
    }
}
