/*
 * Builds the simulator page's status lines from format strings and fills them with live program
 * values. AddLine splits each format into fixed text and placeholders. Placeholders are bound to
 * the elapsed time, the target count, each player's hits and misses, or text defined by the
 * package. UpdateProgramState evaluates the items in each line and writes the joined text into the
 * page's lines. Lines beyond the number the page offers are kept but never shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using belvezo.Localization;
using belvezo.Util;

namespace belvezo.Programs
{
  public class MeltaTroProgramRating
  {
    private delegate void BoolDelegate(bool arg);
    private delegate void IntDelegate(int arg);

    private belvezo.Pages.ProgramSimulatorPage statusPage = null;
    private MeltaTroInterface meltatro;

    private int _programMilliseconds = 0;
    private RatingMode _ratingMode = RatingMode.None;
    private bool _reversed = false;
    private Dictionary<String, Dictionary<String, String>> _strings = new Dictionary<string, Dictionary<String, String>>();
    private List<List<LayoutItem>> _lines = new List<List<LayoutItem>>();
    private List<string> _formatStrings = new List<string>();
    private List<double> _fontSizes = new List<double>();
    private List<FontWeight> _fontWeights = new List<FontWeight>();

    public MeltaTroProgramRating(MeltaTroInterface intf, belvezo.Pages.ProgramSimulatorPage simPage)
    {
      statusPage = simPage;
      meltatro = intf;
    }

    public ProgramPackage ProgramPackage { get; set; }

    public RatingMode RatingMode
    {
      get { return _ratingMode; }
      set { _ratingMode = value; }
    }

    public bool Reversed
    {
      get
      {
        return _reversed;
      }
      set
      {
        _reversed = value;
      }
    }

    public Dictionary<String, Dictionary<String, String>> Strings
    {
      get
      {
        return _strings;
      }
    }

    private List<List<LayoutItem>> Lines
    {
      get
      {
        return _lines;
      }
    }

    public int LineCount
    {
      get
      {
        return _lines.Count;
      }
    }

    /// <summary>
    /// Names and language codes are trimmed, and the language code is lowercased. The first value
    /// wins: adding ("Win ", " EN ", "a") and then ("Win", "en", "b") keeps "a".
    /// </summary>
    public void AddString(String name, String lang, String val)
    {
      name = name.Trim();
      if (!_strings.ContainsKey(name))
        _strings.Add(name, new Dictionary<String, String>());
      lang = lang.Trim().ToLower();
      if (!_strings[name].ContainsKey(lang))
        _strings[name].Add(lang, val);
    }

    /// <summary>
    /// The name is not trimmed here, so it must match the key exactly as AddString stored it;
    /// "{str?}" marks a missing entry.
    /// </summary>
    public string GetDefaultString(String name)
    {
      if (_strings.ContainsKey(name))
      {
        return ProgramPackage.GetDefaultEntry(_strings[name], "{str?}");
      }
      else
        return "{str?}";
    }

    /// <summary>
    /// Only updates names that already exist, and stores the value under the current language code
    /// as given, without lowercasing it.
    /// </summary>
    public void SetDefaultString(string name, string val)
    {
      if (_strings.ContainsKey(name))
      {
        if (_strings[name].ContainsKey(LanguageDictionary.Current.CurrentLanguageCode))
          _strings[name][LanguageDictionary.Current.CurrentLanguageCode] = val;
        else
          _strings[name].Add(LanguageDictionary.Current.CurrentLanguageCode, val);
      }
    }

    /// <summary>
    /// Format and style are recorded even without a page, but the format is then not parsed, so the
    /// line has no items. For example, "Hits: {Player1.Hits}/{Targets}" becomes "Hits: ", a hit
    /// count, "/", and a target count. An unknown name is dropped when there is no package.
    /// </summary>
    public void AddLine(String format, double fontSize, FontWeight fontWeight)
    {
      _formatStrings.Add(format);
      _fontSizes.Add(fontSize);
      _fontWeights.Add(fontWeight);
      _lines.Add(new List<LayoutItem>());
      List<LayoutItem> items = _lines[_lines.Count - 1];
      String itemName = "";
      if (statusPage == null)
        return;
      // Only page lines that exist get the font settings.
      if (_lines.Count <= statusPage.Lines.Length)
      {
        statusPage.Lines[_lines.Count - 1].FontSize = fontSize;
        statusPage.Lines[_lines.Count - 1].FontWeight = fontWeight;
      }
      for (int i = 0; i < format.Length; i++)
      {
        char c = format[i];
        if (c == '{')
        {
          if (itemName != "")
            items.Add(new StaticTextItem(itemName));
          itemName = "";
        }
        else if (c == '}')
        {
          if (itemName != "")
          {
            itemName = itemName.Trim();
            switch (itemName)
            {
              case "Time":
                items.Add(new DynamicItem(() =>
                      {
                        // For example, 754,321 ms gives 12 minutes, 34 seconds and 3 tenths, shown
                        // as "12:34.3".
                        return string.Format("{0:d2}:{1:d2}.{2:d1}",
                          _programMilliseconds / 60000,
                          (_programMilliseconds % 60000) / 1000,
                          (_programMilliseconds % 1000) / 100);
                      }));
                break;
              case "Targets":
                items.Add(new DynamicItem(() => { return meltatro.NumTargets.ToString(); }));
                break;
              case "Player1.Hits":
                items.Add(new DynamicItem(() => { return meltatro.TargetsHit[0].ToString(); }));
                break;
              case "Player2.Hits":
                items.Add(new DynamicItem(() => { return meltatro.TargetsHit[1].ToString(); }));
                break;
              case "Player1.Misses":
                items.Add(new DynamicItem(() => { return meltatro.TargetsMissed[0].ToString(); }));
                break;
              case "Player2.Misses":
                items.Add(new DynamicItem(() => { return meltatro.TargetsMissed[1].ToString(); }));
                break;
              default:
                // user-defined string with possible expression
                if (this.ProgramPackage != null)
                  items.Add(new DynamicTextItem(this.ProgramPackage, itemName));
                break;
            }
            itemName = "";
          }
        }
        else
          itemName += format[i];
      }
      // Text after the last brace, or after a brace that is never closed, is kept as plain text
      // without the brace.
      if (itemName != "")
        items.Add(new StaticTextItem(itemName));
    }

    /// <summary>
    /// Leaves the strings, the rating settings and the text already shown on the page untouched.
    /// </summary>
    public void ClearLines()
    {
      _lines.Clear();
      _formatStrings.Clear();
      _fontSizes.Clear();
      _fontWeights.Clear();
    }

    /// <summary>
    /// Indexes past the stored lines get defaults: size 12 here, normal weight, and an empty
    /// format.
    /// </summary>
    public double GetFontSize(int lineNr)
    {
      if (lineNr < _fontSizes.Count)
        return _fontSizes[lineNr];
      return 12;
    }

    public FontWeight GetFontWeight(int lineNr)
    {
      if (lineNr < _fontWeights.Count)
        return _fontWeights[lineNr];
      return FontWeights.Normal;
    }

    public String GetFormatString(int lineNr)
    {
      if (lineNr < _formatStrings.Count)
        return _formatStrings[lineNr];
      return "";
    }

    /// <summary>
    /// Also blanks every page line and resets it to size 8 with normal weight.
    /// </summary>
    public void Clear()
    {
      _programMilliseconds = 0;
      _ratingMode = RatingMode.None;
      _reversed = false;
      _strings.Clear();
      _lines.Clear();
      _formatStrings.Clear();
      _fontSizes.Clear();
      _fontWeights.Clear();

      if (statusPage != null)
        foreach (var l in statusPage.Lines)
        {
          l.Text = "";
          l.FontSize = 8;
          l.FontWeight = FontWeights.Normal;
        }
    }

    /// <summary>
    /// The program time is copied first, so Time items show the interface's current reading. Items
    /// are evaluated on each call, so every refresh shows the latest counters.
    /// </summary>
    public virtual void UpdateProgramState()
    {
      int idx = 0;
      _programMilliseconds = meltatro.ProgramMilliseconds;

      if (statusPage == null)
        return;
      foreach(List<LayoutItem> items in _lines) 
      {
        if (idx < statusPage.Lines.Length)
        {
          String item_text = "";
          foreach (LayoutItem item in items)
          {
            item_text += item.ToString();
          }
          statusPage.Lines[idx].Text = item_text;
        }
        idx++;
      }
    }
  }
}
