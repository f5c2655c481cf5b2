/*
 * Loads a named set of sound events from a folder under the working directory's sounds subfolder,
 * and plays or stops them by event name. The constructor reads the folder's Soundscape.xml only if
 * the folder exists. Otherwise the object stays empty and every start or stop request is ignored.
 * Each event maps to a nested Player, which creates its WPF MediaPlayer on the first Start and
 * routes later Start and Stop calls onto that player's dispatcher thread. A Player loops by
 * restarting whenever playback ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace belvezo.Programs
{
    public class SoundScape
    {
        public SoundScape(string name)
        {
            _name = name;
            // Resolved against the current working directory, so the name "forest" gives
            // <cwd>\sounds\forest.soundscape. That directory holds Soundscape.xml and the audio
            // files it names.
            _soundScapePath = Path.GetFullPath(Path.Combine("sounds", name + ".soundscape"));
            if (Directory.Exists(_soundScapePath))
                Load();
        }

        public string Name { get { return _name; } }
        public string SoundScapePath { get { return _soundScapePath; } }

        public Dictionary<string, string> HumanReadableNames { get { return _humanReadableNames; } }
        /// <summary>
        /// Passes the soundscape name as GetDefaultEntry's second argument, while
        /// DefaultDescription passes an empty string.
        /// </summary>
        public string DefaultHumanReadableName { get { return ProgramPackage.GetDefaultEntry(_humanReadableNames, _name); } }
        public Dictionary<string, string> Descriptions { get { return _descriptions; } }
        public string DefaultDescription { get { return ProgramPackage.GetDefaultEntry(_descriptions, ""); } }

        /// <summary>
        /// Überprüft, ob das Event dieses Soundscapes vorliegt
        /// </summary>
        public bool HasEvent(string event_name)
        {
            return _events.ContainsKey(event_name);
        }

        /// <summary>
        /// Spiele das entsprechende Event ab
        /// </summary>
        /// <param name="event_name">Event, das abgespielt werden soll</param>
        /// <param name="loop">true: Loop wiederholen; false: Einmalig abspielen</param>
        public void Start(string event_name, bool loop)
        {
            // Unknown event names are ignored, so callers can fire events that this soundscape
            // does not define without an error.
            if (_events.ContainsKey(event_name))
                _events[event_name].Start(loop);
        }

        /// <summary>
        /// Stoppe das entsprechende Event
        /// </summary>
        /// <param name="event_name">Event, das gestoppt werden soll</param>
        public void Stop(string event_name)
        {
            if (_events.ContainsKey(event_name))
                _events[event_name].Stop();
        }

        /// <summary>
        /// Stoppe alle Events
        /// </summary>
        public void StopAll()
        {
            foreach (Player player in _events.Values)
                player.Stop();
        }

        private string TrimXmlText(string txt)
        {
            // Collapses each run of whitespace, including line breaks and indentation from the XML
            // layout, into one space and trims both ends. For example, "\n  Rain on\n  leaves "
            // becomes "Rain on leaves".
            return Regex.Replace(txt, "\\s+", " ").Trim();
        }

        private void Load()
        {
            string errors = "";
            string filename = Path.Combine(_soundScapePath, "Soundscape.xml");

            // Throws if Soundscape.xml is missing or not well-formed. The schema path is relative
            // to the working directory.
            XDocument doc = XDocument.Load(filename);
            XmlSchemaSet schema = new XmlSchemaSet();
            schema.Add(null, "schemas\\Soundscape.xsd");
            // Schema violations are gathered into one message with file name and line number and
            // shown in a modal box. Loading then carries on with whatever the document contains.
            doc.Validate(schema, (sender, e) =>
                {
                    errors += string.Format("{0}({1}): {2}\r\n", filename, e.Exception.LineNumber, e.Exception.Message);
                });

            if (errors != "")
                MessageBox.Show(errors, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);

            // The Parent check keeps only names that are direct children of a SoundScape element,
            // so HumanReadableName elements nested deeper are not taken as the soundscape's name.
            // Dictionary.Add throws on a second entry for the same Language. A missing Language
            // attribute throws when its Value is read.
            foreach (XElement element in from node in doc.Descendants("SoundScape").Descendants("HumanReadableName")
                                         where node.Parent.Name == "SoundScape"
                                         select node)
            {
                _humanReadableNames.Add(element.Attribute("Language").Value, TrimXmlText(element.Value));
            }

            foreach (XElement element in from node in doc.Descendants("SoundScape").Descendants("Description")
                                         where node.Parent.Name == "SoundScape"
                                         select node)
            {
                _descriptions.Add(element.Attribute("Language").Value, TrimXmlText(element.Value));
            }

            // Unlike names and descriptions, Event elements are taken at any depth below
            // SoundScape. Filename is resolved against the soundscape folder, and a duplicate
            // event Name makes Add throw.
            foreach (XElement element in from node in doc.Descendants("SoundScape").Descendants("Event")
                                         select node)
            {
                string filepath = element.Attribute("Filename").Value;
                string fullpath = Path.Combine(_soundScapePath, filepath);

                _events.Add(element.Attribute("Name").Value, new Player(fullpath));
            }
        }

        public override string ToString()
        {
            return DefaultHumanReadableName;
        }

        string _soundScapePath = "";
        string _name = "";
        Dictionary<string, string> _humanReadableNames = new Dictionary<string, string>();
        Dictionary<string, string> _descriptions = new Dictionary<string, string>();
        Dictionary<string, Player> _events = new Dictionary<string, Player>();

        /// <summary>
        /// Wraps one audio file. filename stays empty when the path does not point to an existing
        /// file, which leaves a player that opens nothing.
        /// </summary>
        private class Player
        {
            public Player(string path)
            {
                if (path != null && path != "" && File.Exists(path))
                    filename = path;
            }

            MediaPlayer mediaPlayer;
            bool looped = false;
            string filename = "";

            /// <summary>
            /// Signatures that match Start and Stop, so either method can be queued on the
            /// dispatcher with BeginInvoke.
            /// </summary>
            private delegate void StartDelegate(bool loop);
            private delegate void StopDelegate();

            /// <summary>
            /// Restarts from the beginning each time playback ends while looping is on. The Stop
            /// before Play rewinds the position.
            /// </summary>
            void mediaPlayer_MediaEnded(object sender, EventArgs e)
            {
                if (looped)
                {
                    ((MediaPlayer)sender).Stop();
                    ((MediaPlayer)sender).Play();
                }
            }

            /// <summary>
            /// Creates the MediaPlayer on the calling thread, which ties it to that thread's
            /// dispatcher for all later calls. The MediaEnded handler is attached only when the
            /// file exists.
            /// </summary>
            void Load()
            {
                mediaPlayer = new MediaPlayer();
                if (File.Exists(filename))
                {
                    Console.WriteLine("==> Lade Sound {0}", filename);
                    mediaPlayer.Open(new Uri(Path.GetFullPath(filename)));
                    mediaPlayer.MediaEnded += new EventHandler(mediaPlayer_MediaEnded);
                }
            }

            public void Start(bool loop)
            {
                if (mediaPlayer == null)
                    Load();

                // Calls from other threads are re-queued asynchronously on the player's dispatcher
                // and return at once. This way the loop flag and playback are only changed on the
                // owning thread.
                if (mediaPlayer.Dispatcher.CheckAccess() == false)
                {
                    mediaPlayer.Dispatcher.BeginInvoke(new StartDelegate(Start), loop);
                    return;
                }

                // Stopping first makes a repeated Start replay from the beginning instead of
                // continuing. looped is set before Play so that the end handler sees the new mode.
                mediaPlayer.Stop();
                looped = loop;
                mediaPlayer.Play();
            }

            public void Stop()
            {
                // There is nothing to stop if Start was never called, since the player is only
                // created there.
                if (mediaPlayer != null)
                {
                    if (mediaPlayer.Dispatcher.CheckAccess() == false)
                    {
                        mediaPlayer.Dispatcher.BeginInvoke(new StopDelegate(Stop));
                        return;
                    }

                    // Also stops a play that waits for the file to finish opening.
                    mediaPlayer.Stop();
                }
            }
        }
    }
}
