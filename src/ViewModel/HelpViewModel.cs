namespace MimeTec.Applications.VPad.ViewModel
{
    using System;
    using System.Collections.Generic;
    using Managers;

    /// <summary>
    /// One help topic and the texts of its subsections.
    /// </summary>
    public sealed class HelpTopic
    {
        public HelpTopic(string title)
        {
            Title = title;
            Sections = new List<string>();
        }

        public string Title { get; private set; }

        public List<string> Sections { get; private set; }
    }

    /// <summary>
    /// The Help screen: the help topics and their subsections, read from the language dictionary.
    /// </summary>
    public sealed class HelpViewModel : ViewModelBase, IViewModelInterface
    {
        private List<HelpTopic> _topics;

        /// <summary>
        /// The interface name property.
        /// </summary>
        public string Name
        {
            get { return "Help"; }
        }

        /// <summary>
        /// The topics in the order of the Messages keys, each with its subsections.
        /// </summary>
        public List<HelpTopic> Topics
        {
            get
            {
                if (_topics == null)
                    _topics = ReadTopics();

                return _topics;
            }
        }

        /// <summary>
        /// Reads the texts again, so they follow the current language.
        /// </summary>
        void IViewModelInterface.Loaded()
        {
            _topics = ReadTopics();
            RaisePropertyChanged("Topics");
        }

        void IViewModelInterface.Reset()
        {
            _topics = null;
            RaisePropertyChanged("Topics");
        }

        /// <summary>
        /// The Help keys run from HelpIntro to HelpAboutSub2; a key without "Sub" in its name starts
        /// a topic and the keys after it are its subsections.
        /// </summary>
        private static List<HelpTopic> ReadTopics()
        {
            List<HelpTopic> topics = new List<HelpTopic>();
            HelpTopic current = null;

            for (int i = (int)Messages.HelpIntro; i <= (int)Messages.HelpAboutSub2; i++)
            {
                Messages key = (Messages)i;
                string text = LanguageManager.GetMessage(key);

                if (key.ToString().IndexOf("Sub", StringComparison.Ordinal) < 0)
                {
                    current = new HelpTopic(text);
                    topics.Add(current);
                }
                else if (current != null && !string.IsNullOrEmpty(text))
                {
                    current.Sections.Add(text);
                }
            }

            return topics;
        }
    }
}
