/*
 * Loads and saves a program package folder. The folder constructor reads Package.xml's attributes
 * and child elements into properties, the language-keyed dictionaries and the passed rating, and
 * Save writes the same layout back, taking the playing field's shape from an XTWProgram's mode.
 * The package and its rating point at each other from either constructor. PlayingField is rebuilt
 * on load and again on every Save, sized in percent of the default wall size from Settings.
 * GetDefaultEntry picks which language entry is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using belvezo.Localization;
using belvezo.Properties;

namespace belvezo.Programs
{
    /// <summary>
    /// A program folder "&lt;name&gt;.pkg" whose description is the file Package.xml in it.
    /// </summary>
    public class ProgramPackage
    {
        /// <summary>
        /// Name of the description file inside every package folder, shared by loading and Save.
        /// </summary>
        const string DescriptionFile = "Package.xml";

        /// <summary>
        /// The image path as written in Package.xml, relative to FileName; null when the attribute
        /// is absent.
        /// </summary>
        string imageFile;

        /// <summary>
        /// An empty new package for the editor.
        /// </summary>
        public ProgramPackage(MeltaTroProgramRating rating)
        {
            ProgramRating = rating;
            // The back link is set in both constructors, so the rating can always reach its
            // package.
            rating.ProgramPackage = this;
            // A new package is resizable and centred at 100% of the default wall width and height.
            PlayingField = NewPlayingField(true, PlayingFieldAlignment.Center, 100, 100);
        }

        /// <summary>
        /// Loads the package in folder into the cleared rating.
        /// </summary>
        public ProgramPackage(string folder, MeltaTroProgramRating rating)
        {
            FileName = folder;
            ProgramRating = rating;
            // Cleared first, so strings and lines of an earlier load do not stay in the shared
            // rating.
            rating.Clear();
            // AddLine below needs the package for user-defined strings.
            rating.ProgramPackage = this;

            // A missing file or malformed XML throws here and the package is not created.
            XElement root = XDocument.Load(Path.Combine(folder, DescriptionFile)).Root;
            // String casts give null for an absent attribute, while the int and bool casts below
            // throw, so those attributes are required.
            ProgramType = (string)root.Attribute("Type");
            ProgramFile = (string)root.Attribute("ProgramFile");
            RequiredWidth = (int)root.Attribute("RequiredWidth");
            RequiredHeight = (int)root.Attribute("RequiredHeight");
            RequiresButtonPressedEvent = (bool)root.Attribute("RequiresButtonPressedEvent");
            RequiresButtonReleasedEvent = (bool)root.Attribute("RequiresButtonReleasedEvent");
            RequiresForceMeasurement = (bool)root.Attribute("RequiresForceMeasurement");
            // The sound scape is optional; without the attribute SoundScape stays null and Unload
            // does nothing.
            string soundScape = (string)root.Attribute("SoundScape");
            if (soundScape != null)
                SoundScape = new SoundScape(soundScape);
            imageFile = (string)root.Attribute("Image");
            ReadEntries(root, "Name", Names);
            ReadEntries(root, "Description", Descriptions);

            // Built after the required size is known: PlayingField keeps its size at least that.
            XElement field = root.Element("PlayingField");
            // Enum.Parse throws on an alignment name that is not a PlayingFieldAlignment member.
            PlayingField = NewPlayingField((bool)field.Attribute("CanResize"),
                Enum.Parse<PlayingFieldAlignment>((string)field.Attribute("Alignment")),
                (int)field.Attribute("Width"), (int)field.Attribute("Height"));

            foreach (XElement tag in root.Elements("Tag"))
                Tags.Add(TagList.Instance[(string)tag.Attribute("Name")]);

            XElement ratingElement = root.Element("Rating");
            // RatingMode and Reversed are set on the rating object itself, not stored in this
            // package.
            rating.RatingMode = Enum.Parse<RatingMode>((string)ratingElement.Attribute("Mode"));
            rating.Reversed = (bool)ratingElement.Attribute("Reversed");
            ReadEntries(ratingElement, "Description", RatingDescriptions);
            foreach (XElement s in ratingElement.Elements("String"))
                rating.AddString((string)s.Attribute("Name"), (string)s.Attribute("Language"), s.Value);
            foreach (XElement line in ratingElement.Elements("Line"))
                rating.AddLine(line.Value, (double)line.Attribute("FontSize"),
                    (FontWeight)new FontWeightConverter().ConvertFromInvariantString((string)line.Attribute("FontWeight")));

            foreach (XElement element in root.Elements("Event"))
            {
                MeltaTroProgramEvent ev = new MeltaTroProgramEvent((string)element.Attribute("Name"));
                ReadEntries(element, "Name", ev.HumanReadableNames);
                ReadEntries(element, "Description", ev.Descriptions);
                // Dictionary.Add throws on a second Event with the same Name, which stops the
                // load.
                Events.Add(ev.Name, ev);
            }
        }

        /// <summary>
        /// The package folder.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Relative to FileName once loaded; the editor sets it as a full path.
        /// </summary>
        public string ProgramFile { get; set; }
        public string ProgramType { get; set; }
        public MeltaTroProgramRating ProgramRating { get; private set; }
        public PlayingField PlayingField { get; private set; }
        public SoundScape SoundScape { get; private set; }

        public int RequiredWidth { get; set; }
        public int RequiredHeight { get; set; }
        public bool RequiresButtonPressedEvent { get; set; }
        public bool RequiresButtonReleasedEvent { get; set; }
        public bool RequiresForceMeasurement { get; set; }

        /// <summary>
        /// Keyed by language code, as filled by ReadEntries; the same holds for Descriptions and
        /// RatingDescriptions.
        /// </summary>
        public Dictionary<string, string> Names { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Descriptions { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> RatingDescriptions { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by the event's Name, which Save writes back as the Name attribute.
        /// </summary>
        public Dictionary<string, MeltaTroProgramEvent> Events { get; } = new Dictionary<string, MeltaTroProgramEvent>();
        public List<Tag> Tags { get; } = new List<Tag>();

        /// <summary>
        /// Falls back to the folder name without ".pkg", so a new package gives "".
        /// </summary>
        public string DefaultName { get { return GetDefaultEntry(Names, Path.GetFileNameWithoutExtension(FileName ?? "")); } }
        /// <summary>
        /// Null without any description, so the program list shows its "no description" text.
        /// </summary>
        public string DefaultDescription { get { return GetDefaultEntry(Descriptions, null); } }

        public Uri ImageUri
        {
            // A relative FileName resolves against the current directory, which App sets to the
            // program folder; FileName "Games\Ball.pkg" and image "pic.png" give a file URI ending
            // in "Games/Ball.pkg/pic.png".
            get { return imageFile == null ? null : new Uri(Path.GetFullPath(Path.Combine(FileName, imageFile))); }
        }

        public bool ImageIsAnimated
        {
            // ToLower makes the test case-insensitive, so ".GIF" also counts as animated.
            get { return imageFile != null && Path.GetExtension(imageFile).ToLower() == ".gif"; }
        }

        /// <summary>
        /// The package's picture, or null when it has none or the file is missing. Read fully on
        /// load so the file is not kept locked.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                // Checked before loading, so a missing file gives null instead of an exception
                // from EndInit.
                if (imageFile == null || !File.Exists(ImageUri.LocalPath))
                    return null;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = ImageUri;
                image.EndInit();
                return image;
            }
        }

        public bool IsCompatibleWithThisMeltatro
        {
            get
            {
                // Both sizes must fit; a size equal to the default wall still counts as
                // compatible.
                return RequiredWidth <= Settings.Default.DefaultMeltaTroWidth
                    && RequiredHeight <= Settings.Default.DefaultMeltaTroHeight;
            }
        }

        /// <summary>
        /// The entry of the current language, else the English one, else the first, else fallback.
        /// </summary>
        public static string GetDefaultEntry(Dictionary<string, string> entries, string fallback)
        {
            string entry;
            // With current language "de", entries {en: "A", fr: "B"} give "A", {fr: "B"} gives
            // "B", and an empty dictionary gives the fallback.
            if (entries.TryGetValue(LanguageDictionary.Current.CurrentLanguageCode, out entry)
                || entries.TryGetValue("en", out entry))
                return entry;
            // "First" means first in the dictionary's enumeration order.
            return entries.Count > 0 ? entries.Values.First() : fallback;
        }

        public void Unload()
        {
            if (SoundScape != null)
                SoundScape.StopAll();
        }

        /// <summary>
        /// Writes the description into FileName, creating the folder. A fixed-target program's
        /// field can't be resized and has the required size (PlayingField raises 0% to it); the
        /// other modes use the whole wall.
        /// </summary>
        public void Save(XTWProgram program)
        {
            bool canResize = program.ProgramMode != ProgramMode.FixedTargets;
            // A fixed-target program is written with CanResize false and Width and Height 0.
            int percent = canResize ? 100 : 0;
            // Replaced before writing, so the in-memory field matches the saved one; alignment is
            // always Center here, whatever was loaded.
            PlayingField = NewPlayingField(canResize, PlayingFieldAlignment.Center, percent, percent);

            MeltaTroProgramRating rating = ProgramRating;
            // Each string name gives one String element per language, and the lines are written by
            // index from 0 to LineCount - 1, matching the order the constructor adds them back.
            XElement ratingElement = new XElement("Rating",
                new XAttribute("Mode", rating.RatingMode),
                new XAttribute("Reversed", rating.Reversed),
                WriteEntries("Description", RatingDescriptions),
                rating.Strings.SelectMany(s => s.Value.Select(v => new XElement("String",
                    new XAttribute("Name", s.Key), new XAttribute("Language", v.Key), v.Value))),
                Enumerable.Range(0, rating.LineCount).Select(i => new XElement("Line",
                    new XAttribute("FontSize", rating.GetFontSize(i)),
                    new XAttribute("FontWeight", rating.GetFontWeight(i)),
                    rating.GetFormatString(i))));

            XElement root = new XElement("ProgramPackage",
                new XAttribute("Type", ProgramType),
                // Relative, so that a copied package still finds its program.
                new XAttribute("ProgramFile", Path.GetRelativePath(FileName, Path.Combine(FileName, ProgramFile))),
                new XAttribute("RequiredWidth", RequiredWidth),
                new XAttribute("RequiredHeight", RequiredHeight),
                new XAttribute("RequiresButtonPressedEvent", RequiresButtonPressedEvent),
                new XAttribute("RequiresButtonReleasedEvent", RequiresButtonReleasedEvent),
                new XAttribute("RequiresForceMeasurement", RequiresForceMeasurement),
                SoundScape == null ? null : new XAttribute("SoundScape", SoundScape.Name),
                imageFile == null ? null : new XAttribute("Image", imageFile),
                WriteEntries("Name", Names),
                WriteEntries("Description", Descriptions),
                new XElement("PlayingField",
                    new XAttribute("CanResize", canResize),
                    new XAttribute("Alignment", PlayingField.Alignment),
                    new XAttribute("Width", percent),
                    new XAttribute("Height", percent)),
                Tags.Select(t => new XElement("Tag", new XAttribute("Name", t.Name))),
                ratingElement,
                Events.Values.Select(ev => new XElement("Event",
                    new XAttribute("Name", ev.Name),
                    WriteEntries("Name", ev.HumanReadableNames),
                    WriteEntries("Description", ev.Descriptions))));

            // Creating an existing folder does nothing, so Save also overwrites a package in
            // place.
            Directory.CreateDirectory(FileName);
            root.Save(Path.Combine(FileName, DescriptionFile));
        }

        public override string ToString()
        {
            return DefaultName;
        }

        PlayingField NewPlayingField(bool canResize, PlayingFieldAlignment alignment, int widthPercent, int heightPercent)
        {
            // Each axis is a percentage of the default wall size from Settings, so the same
            // package adapts when those settings change.
            return new PlayingField(this, canResize, alignment,
                new RelativePlayingFieldSize(widthPercent, Settings.Default.DefaultMeltaTroWidth),
                new RelativePlayingFieldSize(heightPercent, Settings.Default.DefaultMeltaTroHeight));
        }

        /// <summary>
        /// Reads the child elements &lt;name Language="code"&gt;text&lt;/name&gt; into entries.
        /// </summary>
        static void ReadEntries(XElement parent, string name, Dictionary<string, string> entries)
        {
            // A repeated language keeps the last element's text, since the indexer overwrites.
            foreach (XElement element in parent.Elements(name))
                entries[(string)element.Attribute("Language")] = element.Value;
        }

        static IEnumerable<XElement> WriteEntries(string name, Dictionary<string, string> entries)
        {
            // One element per dictionary entry, the same shape ReadEntries reads back.
            return entries.Select(e => new XElement(name, new XAttribute("Language", e.Key), e.Value));
        }
    }
}
