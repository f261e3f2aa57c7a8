/*
 * Loads localized string dictionaries compiled as BAML from application resources and serves
 * lookups from the active one. ChangeLanguage swaps the current dictionary under a lock, keeping
 * the previous one so LoadTranslationsForElement can replace it in an element's merged
 * dictionaries, and then raises TranslationChanged. Translate normalizes keys and falls back to
 * the key text when no string is found.
 */
using Shared.Constants;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Shared.Localizations
{
    public static class BamlReader
    {
        public static object Load(System.IO.Stream stream)
        {
            System.Windows.Markup.ParserContext parserContext = new System.Windows.Markup.ParserContext();
            // Calls the non-public static XamlReader.LoadBaml through reflection with a fresh
            // parser context, no parent and false as the last argument; if that method is not
            // found, GetMethod returns null and the Invoke call throws.
            return typeof(System.Windows.Markup.XamlReader).GetMethod("LoadBaml",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Invoke(null, new object[] { stream, parserContext, null, false });
        }
    }

    public class TranslationManager
    {
        private static TranslationManager instance;
        private ResourceDictionary mPreviousResources;
        private ResourceDictionary mResources;
        private UILanguage mlanguage;
        private object mResourceLockObject = new object();

        //0# Short Constructor
        public TranslationManager()
        {
            ChangeLanguage(UILanguage.English);
        }
        //1# Full Constructor
        public TranslationManager(UILanguage language)
        {
            ChangeLanguage(language);
            // Only this constructor registers itself as the shared instance; the parameterless one
            // does not.
            instance = this;
        }

        public UILanguage ActiveLanguage { get { return mlanguage; } }
        public event EventHandler TranslationChanged;

        public static TranslationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // On first access, an English manager is created and kept.
                    instance = new TranslationManager();
                }
                return instance;
            }
        }

        public void ChangeLanguage(UILanguage language)
        {
            ResourceDictionary localizedDictionary;
            // dlang checks if language is empty, set language to default if true. Returns URI for Language.
            string dLang = language.GetLanguageURI();
            if (string.IsNullOrEmpty(dLang))
            {
                // Any language without a URI falls back to the English dictionary, while mlanguage
                // still records the requested language.
                dLang = UILanguage.English.GetLanguageURI();
            }
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(new Uri(dLang, UriKind.Relative));
            localizedDictionary = (ResourceDictionary)BamlReader.Load(info.Stream);
            info.Stream.Close();

            lock (mResourceLockObject)
            {
                mPreviousResources = mResources;
                mResources = localizedDictionary;

                mlanguage = language;
            }
            if (TranslationChanged != null)
            {
                TranslationChanged(this, new EventArgs());
            }
        }

        public void LoadTranslationsForElement(FrameworkElement element)
        {
            element.Dispatcher.Invoke(new Action(() =>
            {
                // The new dictionary is added before the previous one is removed, and only the
                // immediately previous dictionary is removed.
                element.Resources.MergedDictionaries.Add(mResources);
                if (mPreviousResources != null)
                {
                    if (element.Resources.MergedDictionaries.Contains(mPreviousResources))
                    {
                        element.Resources.MergedDictionaries.Remove(mPreviousResources);
                    }
                }
            }));
        }

        public string Translate(string originalKey, string defaultValue = null)
        {
            string returnValue = defaultValue ?? string.Empty;

            // Keys are trimmed, lower-cased and have spaces turned into hyphens, so "Total time"
            // looks up "total-time".
            string key = originalKey.Trim().ToLower().Replace(" ", "-");

            lock (mResourceLockObject)
            {
                if (mResources.Contains(key))
                {
                    try
                    {
                        returnValue = mResources[key] as string;
                    }
                    catch
                    { }
                }

                // An empty result, including a non-string value or a missing key with no
                // defaultValue, returns the original untrimmed key.
                if (string.IsNullOrEmpty(returnValue))
                {
                    return originalKey;
                }
            }

            return returnValue;
        }
    }
}
