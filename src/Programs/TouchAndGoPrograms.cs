/*
 * Maps numbered slots to program package names and keeps them in TouchAndGo.xml in the working
 * directory. The constructor reads that file, or starts from an empty TouchAndGo document when the
 * file is missing. It keeps the XmlDocument so that saving updates it in place and leaves other
 * content untouched. Every SetProgram call writes the whole document back at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace belvezo.Programs
{
	public class TouchAndGoPrograms
	{
        public const string EmptyProgramDefinitionString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><TouchAndGo></TouchAndGo>";
        const string ProgramDefinitionFile = "TouchAndGo.xml";

        /// <summary>
        /// The loaded document is kept for the object's lifetime. Save edits its Program elements
        /// and writes it out.
        /// </summary>
        XmlDocument doc = new XmlDocument();

		public TouchAndGoPrograms()
		{
            Programs = new Dictionary<int, string>();

            if (File.Exists(ProgramDefinitionFile))
            {
                doc.Load(ProgramDefinitionFile);
                // Elements missing either attribute are skipped. A non-numeric Index makes
                // int.Parse throw and a repeated Index makes Add throw, and the empty catch drops
                // that element. As a result, the first element for a slot wins.
                foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName("Program").Cast<XmlNode>().Where(n => n.Attributes["Index"] != null && n.Attributes["ProgramPackage"] != null))
                {
                    try
                    {
                        Programs.Add(int.Parse(node.Attributes["Index"].Value), node.Attributes["ProgramPackage"].Value);
                    }
                    catch
                    {
                    }
                }
            }
            else
                doc.LoadXml(EmptyProgramDefinitionString);
		}
        
        private Dictionary<int, string> Programs { get; set; }

        public void ForEach(ForEachDelegate d)
        {
            // Visits slots in ascending index order whatever the file order is, so indices 3, 1, 2
            // are passed as 1, 2, 3.
            foreach (var index in Programs.Keys.OrderBy(k => k))
            {
                d(index, Programs[index]);
            }
        }

        public string GetProgram(int index)
        {
            if (Programs.ContainsKey(index))
                return Programs[index];

            // An unassigned slot yields an empty string rather than null or an exception.
            return "";
        }

        public void SetProgram(int index, string program_package)
        {
            if (Programs.ContainsKey(index))
            {
                Programs[index] = program_package;
            }
            else
            {
                Programs.Add(index, program_package);
            }
            // Saves on every change, so each assignment is written to the file immediately.
            Save();
        }
        
        private void Save()
        {
            foreach (var key in Programs.Keys.OrderBy(k => k))
            {
                try
                {
                    // Elements the loader skips (no number as Index, no ProgramPackage) are not
                    // reused, so the slot gets a new element instead.
                    XmlNode node = doc.DocumentElement.GetElementsByTagName("Program").Cast<XmlNode>().Where(n => n.Attributes["Index"] != null && n.Attributes["ProgramPackage"] != null && int.TryParse(n.Attributes["Index"].Value, out int index) && index == key).FirstOrDefault();
                    if (node != null)
                    {
                        // When the file holds several elements for this index, only the first is
                        // updated, which is the same element the constructor kept.
                        node.Attributes["ProgramPackage"].Value = Programs[key];
                    }
                    else
                    {
                        node = doc.CreateElement("Program");
                        node.Attributes.Append(doc.CreateAttribute("Index"));
                        node.Attributes.Append(doc.CreateAttribute("ProgramPackage"));
                        node.Attributes["Index"].Value = key.ToString();
                        node.Attributes["ProgramPackage"].Value = Programs[key];
                        doc.DocumentElement.AppendChild(node);
                    }
                }
                catch
                {
                }
            }

            // Written relative to the working directory, which creates the file on the first save
            // if it did not exist.
            doc.Save(ProgramDefinitionFile);
        }

        public delegate void ForEachDelegate(int index, string programPackage);

	}
}
