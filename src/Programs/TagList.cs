/*
 * Keeps the application's single shared list of tags, read from Tags.xml in the working directory
 * on first access to Instance. Loading validates the file against a schema and reports problems in
 * a message box. It then merges every Tag element that has Name, Language and Text into one Tag
 * per name, with one text per language. Importing merges another tag file into this list and
 * rewrites the tag file, keeping the previous contents as a .bak copy and restoring it if writing
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Windows;

namespace belvezo.Programs
{
    public class TagList : IEnumerable<Tag>
    {
        string tagFileName;
        private static TagList _instance;
        List<Tag> _tags = new List<Tag>();

        private TagList()
        {
        }

        private TagList(string path)
        {
            tagFileName = path;

            Load();
            // Sorts by each tag's default text through Tag.CompareTo. Tags added later are
            // appended at the end and the list is not sorted again.
            _tags.Sort();
        }

        public static TagList Instance
        {
            get
            {
                // The first access loads Tags.xml relative to the current working directory. Every
                // later access returns the same instance.
                if (_instance == null)
                {
                    _instance = new TagList("Tags.xml");
                }

                return _instance;
            }
        }

        public Tag this[string name]
        {
            get
            {
                // Linear search by identifier that returns the first match. Names compare
                // case-sensitively, and an unknown name throws KeyNotFoundException instead of
                // returning null.
                foreach (Tag tag in _tags)
                {
                    if (tag.Name == name)
                        return tag;
                }
                throw new KeyNotFoundException(string.Format("Der Tag mit dem Name \"{0}\" konnte nicht gefunden werden.", name));
            }
        }

        public Tag this[int index]
        {
            get
            {
                // Positions follow the sorted order from loading, with later additions at the end.
                // An out-of-range index throws ArgumentOutOfRangeException.
                return _tags[index];
            }
        }

        public void Add(Tag tag, string language, string text)
        {
            // Sets or overwrites the text for one language on the given tag. This overload does
            // not add the tag to the list.
            tag.Values[language] = text;
        }

        public void Add(string tag_name, string language, string text)
        {
            bool found_tag = false;
            // Every tag with this name gets the text, not only the first. A name not yet present
            // creates a new tag appended at the end. Load relies on this to merge several Tag
            // elements with the same Name, one per language.
            foreach (Tag tag in _tags)
            {
                if (tag.Name == tag_name)
                {
                    tag.Values[language] = text;
                    found_tag = true;
                }
            }

            if (!found_tag)
            {
                Tag newtag = new Tag(tag_name);
                newtag.Values[language] = text;
                _tags.Add(newtag);
            }
        }

        public Tag GetTagFromDefaultValue(string val)
        {
            foreach (Tag tag in _tags)
            {
                // Compares against each tag's default text, not its name, and returns the first
                // match.
                if (tag.DefaultValue == val)
                    return tag;
            }

            throw new KeyNotFoundException(string.Format("Der Tag mit dem Wert \"{0}\" konnte nicht gefunden werden.", val));
        }

        private void Load()
        {
            string errors = "";

            XDocument doc = XDocument.Load(tagFileName);
            XmlSchemaSet schema = new XmlSchemaSet();
            schema.Add(null, "schemas\\TagList.xsd");
            // Validation errors are reported but loading continues with the entries that have all
            // three attributes.
            doc.Validate(schema, (sender, e) =>
                {
                    errors += string.Format("{0}({1}): {2}\r\n", Path.GetFullPath(tagFileName), e.Exception.LineNumber, e.Exception.Message);
                });

            if (errors != "")
                MessageBox.Show(errors, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);

            // Each XML Tag element carries one language of one tag. For example, two elements with
            // Name "x" and languages "de" and "en" become one Tag with two Values entries.
            foreach (XElement element in from node in doc.Descendants("TagList").Descendants("Tag")
                                         where node.Attribute("Name") != null && node.Attribute("Language") != null && node.Attribute("Text") != null
                                         select node)
            {
                Add(element.Attribute("Name").Value, element.Attribute("Language").Value, element.Attribute("Text").Value);
            }
        }

        private void Save()
        {
            XmlTextWriter writer = null;

            // The backup is overwritten on each save, so Tags.xml is copied to Tags.bak, which the
            // catch block restores from.
            if (File.Exists(tagFileName))
                File.Copy(tagFileName, Path.ChangeExtension(tagFileName, "bak"), true);

            try
            {
                writer = new XmlTextWriter(tagFileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                // Records the operating system user name and the local date and time of the edit
                // in a header comment.
                writer.WriteComment(string.Format("TagList edited by {0} on {1} {2}.",
                            Environment.UserName,
                            DateTime.Now.ToShortDateString(),
                            DateTime.Now.ToShortTimeString()));
                writer.WriteStartElement("TagList");
                // Declares the xsi prefix so that the schemaLocation attribute below can point to
                // TagList.xsd.
                writer.WriteStartAttribute("xmlns", "xsi", "http://www.w3.org/2000/xmlns/");
                writer.WriteValue("http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteEndAttribute();
                writer.WriteStartAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteValue("TagList.xsd");
                writer.WriteEndAttribute();

                foreach (Tag tag in _tags)
                {
                    // Writes one Tag element per tag and language, the same shape that Load reads
                    // back.
                    foreach (string lang in tag.Values.Keys)
                    {
                        writer.WriteStartElement("Tag");
                        writer.WriteStartAttribute("Name");
                        writer.WriteValue(tag.Name);
                        writer.WriteEndAttribute();
                        writer.WriteStartAttribute("Language");
                        writer.WriteValue(lang);
                        writer.WriteEndAttribute();
                        writer.WriteStartAttribute("Text");
                        writer.WriteValue(tag.Values[lang]);
                        writer.WriteEndAttribute();
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
            catch (Exception ex)
            {
                if (writer != null)
                    writer.Close();
                // On failure, the partly written file is replaced by the backup taken above before
                // the error is reported.
                File.Delete(tagFileName);
                File.Copy(Path.ChangeExtension(tagFileName, "bak"), tagFileName);
                App.ShowExceptionTrace("TagList.Save()", ex);
            }
        }

        public void ImportTagsFromFile(string path)
        {
            // The imported file is loaded through the private constructor, so it is validated,
            // reported and sorted like Tags.xml. For a tag whose name is already known, each
            // imported language overwrites or adds a text. Tags with unknown names are appended as
            // the imported objects.
            foreach (Tag importedTag in new TagList(path))
            {
                Tag localTag = null;
                foreach (Tag search_tag in _tags)
                {
                    if (importedTag.Name == search_tag.Name)
                        localTag = search_tag;
                }

                if (localTag != null)
                {
                    foreach (string lang in importedTag.Values.Keys)
                    {
                        localTag.Values[lang] = importedTag.Values[lang];
                    }
                }
                else
                    _tags.Add(importedTag);
            }

            // Writes the merged list back to this instance's own file, not to the imported path.
            Save();
        }

        System.Collections.Generic.IEnumerator<Tag> IEnumerable<Tag>.GetEnumerator()
        {
            // Iterates _tags directly, so adding tags during enumeration makes List throw
            // InvalidOperationException.
            foreach (Tag tag in _tags)
                yield return tag;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (Tag tag in _tags)
                yield return tag;
        }
    }
}
