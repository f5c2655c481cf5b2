/*
 * Describes one named program event with display names and descriptions keyed by language. The
 * Default properties choose one entry through ProgramPackage.GetDefaultEntry.
 */
using System.Collections.Generic;
using System.Windows;

namespace belvezo.Programs
{
  public class MeltaTroProgramEvent : UIElement
  {
    private string _event_name = "";
    private Dictionary<string, string> _human_readable_names = new Dictionary<string, string>();
    private Dictionary<string, string> _event_descriptions = new Dictionary<string, string>();

    public MeltaTroProgramEvent(string name)
    {
      _event_name = name;
    }

    public string Name
    {
      get
      {
        return _event_name;
      }
    }

    public string DefaultHumanReadableName
    {
      get
      {
        // The event's name is passed as the fallback, so an event with no entries shows its raw
        // name.
        return ProgramPackage.GetDefaultEntry(_human_readable_names, _event_name);
      }
    }

    public Dictionary<string, string> HumanReadableNames
    {
      get
      {
        return _human_readable_names;
      }
    }

    public string DefaultDescription
    {
      get
      {
        return ProgramPackage.GetDefaultEntry(_event_descriptions, _event_name);
      }
    }

    public Dictionary<string, string> Descriptions
    {
      get
      {
        return _event_descriptions;
      }
    }
  }
}
