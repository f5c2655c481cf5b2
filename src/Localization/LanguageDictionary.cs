/*
 * Provides one shared localization instance that picks the UI language at startup, switches it on
 * request and looks up translated strings in the Language resources. The constructor reads the
 * stored setting, uses the OS language for "system" and English for any unlisted code, then calls
 * SetLanguage. SetLanguage changes the current thread's culture, which lookups and
 * CurrentLanguageCode read back, then raises PropertyChanged and OnLanguageChanged so bindings and
 * subscribers refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using belvezo.Localization.Resources;
using belvezo.Properties;

namespace belvezo.Localization
{
  public class LanguageDictionary : INotifyPropertyChanged
  {
    /// <summary>
    /// Built during type initialization, so the settings lookup and first SetLanguage run once, on
    /// the thread that triggers it.
    /// </summary>
    public static LanguageDictionary Current { get; } = new LanguageDictionary();

    private ResourceManager ResourceManager { get; } = Language.ResourceManager;

    public List<AppLanguage> AvailableLanguages { get; } = new List<AppLanguage>
    {
      new AppLanguage("de", "Deutsch"),
      new AppLanguage("en", "English" ),
      new AppLanguage("fr", "Français (game texts only)")
    };

    public CultureInfo CurrentCulture => Thread.CurrentThread.CurrentCulture;
    public string this[string fieldName] => GetLocalizedText(fieldName);
    public event EventHandler OnLanguageChanged;
    public string CurrentLanguageCode => CurrentCulture.TwoLetterISOLanguageName;
    /// <summary>
    /// Null when the culture's two-letter code is not in AvailableLanguages.
    /// </summary>
    public AppLanguage CurrentLanguage => AvailableLanguages.FirstOrDefault(x => x.LanguageCode == CurrentLanguageCode);

    private LanguageDictionary()
    {
      //load configured language
      string defaultLanguage;
      if(Settings.Default.AppLanguage == "system")
      {
        defaultLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
      }
      else
      {
        defaultLanguage = Settings.Default.AppLanguage;
      }
      // An Italian system culture, for example, yields "it", which is not listed, so English is
      // used.
      if(!AvailableLanguages.Exists(x => x.LanguageCode == defaultLanguage))
      {
        //language from configuration is not supported so set to default
        SetLanguage("en");
      }
      else
      {
        SetLanguage(defaultLanguage);
      }
    }

    /// <summary>
    /// Only the calling thread's culture changes, and an identifier CultureInfo does not know
    /// throws before any event is raised.
    /// </summary>
    public void SetLanguage(string languageIdentifier, bool saveInSettings = false)
    {
      //set language
      Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(languageIdentifier);

      //raise property changed event to notify all bindings that language changed
      NotifyPropertyChanged("");

      //notify subscribers that language has changed (they dont work for standard window title string)
      OnLanguageChanged?.Invoke(this, new EventArgs());

      if (saveInSettings)
      {
        //save setting
        Settings.Default.AppLanguage = CurrentLanguageCode;
        // Stores the two-letter code of the culture just set, such as "fr", never "system".
        Settings.Default.Save();
      }
    }

    public string GetLocalizedText(string fieldName)
    {
      var text = ResourceManager.GetString(fieldName, CurrentCulture);
      // A key found in no resource culture gives "?Title?" for "Title" instead of null, so gaps
      // show in the UI.
      return text ?? ("?" + fieldName + "?");
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
