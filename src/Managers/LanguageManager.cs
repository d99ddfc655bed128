/*
 * Keeps the application's UI language as static state and swaps one language resource dictionary
 * in the WPF application's merged dictionaries. InitLanguage reads the current culture into
 * NativeLanguage and then calls LoadLanguage. While AutoSelect is on, every load overwrites
 * Language with NativeLanguage, so a language passed to SetLanguage only holds when AutoSelect is
 * false. LoadLanguage also sets the dispatcher thread's cultures. GetMessage reads strings from
 * the last dictionary loaded and returns an empty string until one exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace MimeTec.Applications.VPad.Managers
{
    internal static class LanguageManager
    {
        #region Fields
        /// <summary>
        /// Defaults to true, so LoadLanguage follows the system culture until a caller turns this
        /// off.
        /// </summary>
        private static bool _autoSelect = true;
        /// <summary>
        /// The dictionary currently merged into application resources; GetMessage reads from it, so
        /// messages are empty strings while it is null.
        /// </summary>
        private static ResourceDictionary _languageDictionary = null;
        private static Languages _targetLanguage = Languages.English;
        private static Languages _nativeLanguage = Languages.English;

        /// <summary>
        /// Maps lowercase two-letter ISO codes to Languages; GetLanguage falls back to English for
        /// any code not listed here.
        /// </summary>
        private static readonly Dictionary<string, Languages> _languageMap = new Dictionary<string, Languages>()
        {
            {"en", Languages.English},
            {"fr", Languages.French},
            {"de", Languages.German},
            {"it", Languages.Italian},
            {"ja", Languages.Japanese},
            {"pt", Languages.Portuguese},
            {"es", Languages.Spanish},
        };

        /// <summary>
        /// Reverse of the code map, used to build the resource file name; LoadLanguage throws
        /// KeyNotFoundException for a Languages value missing here.
        /// </summary>
        private static readonly Dictionary<Languages, string> _cultureMap = new Dictionary<Languages, string>()
        {
            {Languages.English, "en"},
            {Languages.French, "fr"},
            {Languages.German, "de"},
            {Languages.Italian, "it"},
            {Languages.Japanese, "ja"},
            {Languages.Portuguese, "pt"},
            {Languages.Spanish, "es"},
        };
        #endregion

        #region Properties
        internal static bool AutoSelect
        {
            get { return LanguageManager._autoSelect; }
            set { LanguageManager._autoSelect = value; }
        }

        internal static Languages Language
        {
            get { return LanguageManager._targetLanguage; }
            set { LanguageManager._targetLanguage = value; }
        }

        internal static Languages NativeLanguage
        {
            get { return LanguageManager._nativeLanguage; }
            set { LanguageManager._nativeLanguage = value; }
        }
        #endregion

        #region Calls
        /// <summary>
        /// NativeLanguage must be set before LoadLanguage, because with AutoSelect on the load
        /// copies Language from it.
        /// </summary>
        internal static void InitLanguage()
        {
            LanguageManager.NativeLanguage = GetLanguage;
            LoadLanguage();
        }

        internal static void LoadLanguage()
        {
            // With no merged dictionaries the method returns before touching Language or the
            // cultures, so a language dictionary must already be merged at startup.
            if (Application.Current.Resources.MergedDictionaries == null)
            {
                return;
            }

            if (Application.Current.Resources.MergedDictionaries.Count < 1)
            {
                return;
            }

            if (AutoSelect)
            {
                Language = NativeLanguage;
            }

            // Worked example: Language French gives "fr", file "lang.fr.xaml" and the relative URI
            // "/Resources/lang.fr.xaml".
            string lang = LanguageManager._cultureMap[Language];
            string file = "lang." + lang + ".xaml";
            string path = "/Resources/" + file;
            Uri source = new Uri(path, UriKind.Relative);

            //change language for localization
            Application.Current.Dispatcher.Thread.CurrentUICulture = new CultureInfo(lang, true);
            // The UI culture and the formatting culture are both switched; the true argument lets
            // user overrides of the culture apply.
            Application.Current.Dispatcher.Thread.CurrentCulture = new CultureInfo(lang, true);

            // Sources are lowercased before matching, and the file name is built from lowercase
            // codes. The loop stops at the first match either way: the break after Remove is
            // needed because changing the collection invalidates the foreach enumerator.
            foreach (var dictionary in Application.Current.Resources.MergedDictionaries)
            {
                string s = dictionary.Source.ToString().ToLowerInvariant();

                if (s.Contains(file))
                {
                    // The target file is already merged: it is reused and its Source is assigned
                    // again, and no new dictionary is loaded.
                    _languageDictionary = dictionary;
                    _languageDictionary.Source = source;
                    return;
                }
                else if (s.Contains("lang"))
                {
                    Application.Current.Resources.MergedDictionaries.Remove(dictionary);
                    break;
                }
            }

            //unload memory if set
            if (_languageDictionary != null)
            {
                // The old dictionary has already been removed from the merged list; clearing
                // empties its entries before the reference is replaced.
                _languageDictionary.Clear();
            }

            // The as cast yields null when the loaded resource is not a ResourceDictionary, which
            // sends control to the English fallback below.
            _languageDictionary = Application.LoadComponent(source) as ResourceDictionary;

            if (_languageDictionary != null)
            {
                _languageDictionary.Source = source;
                Application.Current.Resources.MergedDictionaries.Add(_languageDictionary);
            }
            else
            {
                // Fallback to the English resource file when the requested language file does not
                // load as a dictionary.
                Uri source2 = new Uri("/Resources/lang.en.xaml", UriKind.Relative);
                _languageDictionary = Application.LoadComponent(source2) as ResourceDictionary;
                _languageDictionary.Source = source2;
                Application.Current.Resources.MergedDictionaries.Add(_languageDictionary);
            }
        }

        /// <summary>
        /// Built from the system culture through GetLanguage, not from the Language property, so
        /// SetLanguage does not change it.
        /// </summary>
        internal static CultureInfo GetCulture
        {
            get 
            {
                return new CultureInfo(_cultureMap[GetLanguage]);
            }
        }

        internal static Languages GetLanguage
        {
            get
            {
                Languages value;

                // Worked example: culture "de-DE" gives "de" and returns German; "nl" is not
                // mapped, so English is returned.
                if (_languageMap.TryGetValue(CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant(), out value))
                {
                    return value;
                }

                return Languages.English;
            }
        }

        internal static string GetLanguagePrefix
        {
            get
            {
                try
                {
                    string code = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant();
                    // Same fallback as GetLanguage but returns the code itself; any exception
                    // while reading the culture also yields "en".
                    return _cultureMap.ContainsValue(code) ? code : "en";
                }
                catch
                {
                    return "en";
                }
            }
        }

        /// <summary>
        /// Indexes outside 0–7 return English; any other index is cast straight to Languages, so it
        /// must follow the enum's numeric order.
        /// </summary>
        internal static Languages GetLanguageKey(int Index)
        {
            if (Index < 0 || Index > 7)
                return Languages.English;

            return (Languages)Index;
        }

        /// <summary>
        /// Numeric value of the selected language, the inverse of GetLanguageKey for in-range
        /// values.
        /// </summary>
        internal static int GetLanguageIndex
        {
            get { return (int)Language; }
        }

        /// <summary>
        /// The enum name is the resource key, for example Messages.TitleFilePath looks up
        /// "TitleFilePath". A missing key or a lookup exception gives an empty string, and a value
        /// that is not a string comes back as null.
        /// </summary>
        internal static string GetMessage(Messages MessageKey)
        {
            if (_languageDictionary == null)
            {
                return string.Empty;
            }

            try
            {
                string key = MessageKey.ToString();
                if (_languageDictionary.Contains(key))
                {
                    return _languageDictionary[key] as string;
                }
            }
            catch
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// While AutoSelect is true, LoadLanguage replaces Target with NativeLanguage.
        /// </summary>
        internal static void SetLanguage(Languages Target)
        {
            Language = Target;
            LoadLanguage();
        }
        #endregion
    }
}
