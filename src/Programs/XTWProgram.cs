using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using belvezo.Editor;

namespace belvezo.Programs
{
    /// <summary>
    /// A program made in the editor: fixed targets, a number of random targets, or random targets
    /// for a play time. With two players, player 1 (index 0) plays the left half of the field and
    /// player 2 the right half.
    /// </summary>
    public class XTWProgram
    {
        /// <summary>
        /// A lit target: its cell, the time it times out and the delay before the next target.
        /// Wait is false for a "Next" target, whose successor is already scheduled.
        /// </summary>
        private class Light
        {
            public int X, Y, Deadline, Delay;
            public bool Wait;
        }

        private class Player
        {
            public List<Light> Lit = new List<Light>();
            public int Shown;
            /// <summary>
            /// Time the next target is due, -1 while none is scheduled.
            /// </summary>
            public int NextAt = -1;
            public bool Done;
        }

        private static Random rand = new Random();
        private MeltaTroInterface meltatro;
        private Multimedia.Timer timer;
        private Player[] players;
        private int numTargets;
        private int endTime;

        /// <summary>
        /// meltatro is null in the editor. The program file is read when the package has one.
        /// </summary>
        public XTWProgram(MeltaTroInterface meltatro, ProgramPackage package)
        {
            this.meltatro = meltatro;
            ProgramPackage = package;
            if (package.ProgramFile == null || !File.Exists(Path.Combine(package.FileName, package.ProgramFile)))
                return;
            XElement root = XElement.Load(Path.Combine(package.FileName, package.ProgramFile));
            TwoPlayers = (bool)root.Attribute("TwoPlayers");
            ProgramMode = Enum.Parse<ProgramMode>((string)root.Attribute("ProgramMode"));
            MeltaTroModel = Enum.Parse<MeltaTroModel>((string)root.Attribute("MeltaTroModel"));
            Timeout = (int)root.Attribute("Timeout");
            RandomTargets = (int)root.Attribute("RandomTargets");
            ProgramTime = (int)root.Attribute("ProgramTime");
            PlayerColors[0] = (string)root.Attribute("Player1Color");
            PlayerColors[1] = (string)root.Attribute("Player2Color");
            RequiresButtonPressedEvent = (bool)root.Attribute("RequiresButtonPressedEvent");
            RequiresButtonReleasedEvent = (bool)root.Attribute("RequiresButtonReleasedEvent");
            RequiresForceMeasurement = (bool)root.Attribute("RequiresForceMeasurement");
            AbortAfterTimeout = (bool)root.Attribute("AbortAfterTimeout");
            SwitchDelay = (int)root.Attribute("SwitchDelay");
            RandomSwitchDelay = (int)root.Attribute("RandomSwitchDelay");
            foreach (XElement t in root.Elements("Target"))
            {
                Targets.Add(new XTWPTarget((int)t.Attribute("Position"), (int)t.Attribute("Column"), (int)t.Attribute("Row"),
                    (string)t.Attribute("Color1"), (string)t.Attribute("Color2"), (string)t.Attribute("OnActivate"),
                    (int)t.Attribute("Delay"), (int)t.Attribute("Timeout")));
            }
        }

        public ProgramPackage ProgramPackage { get; private set; }
        public bool TwoPlayers { get; set; }
        public ProgramMode ProgramMode { get; set; }
        public MeltaTroModel MeltaTroModel { get; set; } = MeltaTroModel.belveZo64;
        /// <summary>
        /// How long a target stays lit, in ms.
        /// </summary>
        public int Timeout { get; set; } = 3000;
        public int RandomTargets { get; set; } = 10;
        /// <summary>
        /// Play time in seconds.
        /// </summary>
        public int ProgramTime { get; set; } = 60;
        public string[] PlayerColors { get; private set; } = new string[] { "random", "random" };
        public List<XTWPTarget> Targets { get; private set; } = new List<XTWPTarget>();
        public bool RequiresButtonPressedEvent { get; set; }
        public bool RequiresButtonReleasedEvent { get; set; }
        public bool RequiresForceMeasurement { get; set; }
        public bool AbortAfterTimeout { get; set; }
        /// <summary>
        /// Delay before the next target in ms, plus a random part of up to RandomSwitchDelay ms.
        /// </summary>
        public int SwitchDelay { get; set; }
        public int RandomSwitchDelay { get; set; }

        /// <summary>
        /// Fixed targets: the cells their targets use, both halves with two players. Random
        /// modes: one cell per player.
        /// </summary>
        public int RequiredColumns
        {
            get
            {
                if (ProgramMode != ProgramMode.FixedTargets)
                    return TwoPlayers ? 2 : 1;
                int columns = 0;
                foreach (XTWPTarget t in Targets)
                    columns = Math.Max(columns, t.Column + 1);
                return TwoPlayers ? 2 * columns : columns;
            }
        }

        public int RequiredRows
        {
            get
            {
                if (ProgramMode != ProgramMode.FixedTargets)
                    return 1;
                int rows = 0;
                foreach (XTWPTarget t in Targets)
                    rows = Math.Max(rows, t.Row + 1);
                return rows;
            }
        }

        /// <summary>
        /// Writes what the constructor reads, creating the package folder if needed.
        /// </summary>
        public void Save()
        {
            string file = Path.Combine(ProgramPackage.FileName, ProgramPackage.ProgramFile);
            XElement root = new XElement("XTWProgram",
                new XAttribute("TwoPlayers", TwoPlayers),
                new XAttribute("ProgramMode", ProgramMode),
                new XAttribute("MeltaTroModel", MeltaTroModel),
                new XAttribute("Timeout", Timeout),
                new XAttribute("RandomTargets", RandomTargets),
                new XAttribute("ProgramTime", ProgramTime),
                new XAttribute("Player1Color", PlayerColors[0]),
                new XAttribute("Player2Color", PlayerColors[1]),
                new XAttribute("RequiresButtonPressedEvent", RequiresButtonPressedEvent),
                new XAttribute("RequiresButtonReleasedEvent", RequiresButtonReleasedEvent),
                new XAttribute("RequiresForceMeasurement", RequiresForceMeasurement),
                new XAttribute("AbortAfterTimeout", AbortAfterTimeout),
                new XAttribute("SwitchDelay", SwitchDelay),
                new XAttribute("RandomSwitchDelay", RandomSwitchDelay));
            foreach (XTWPTarget t in Targets)
            {
                root.Add(new XElement("Target",
                    new XAttribute("Position", t.Position),
                    new XAttribute("Column", t.Column),
                    new XAttribute("Row", t.Row),
                    new XAttribute("Color1", t.Color[0]),
                    new XAttribute("Color2", t.Color[1]),
                    new XAttribute("OnActivate", t.OnActivate),
                    new XAttribute("Delay", t.Delay),
                    new XAttribute("Timeout", t.Timeout)));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            root.Save(file);
        }

        public void Start()
        {
            players = new Player[TwoPlayers ? 2 : 1];
            Targets.Sort((a, b) => a.Position.CompareTo(b.Position));
            numTargets = ProgramMode == ProgramMode.FixedTargets ? Targets.Count :
                ProgramMode == ProgramMode.RandomTargets ? RandomTargets : 0;
            meltatro.ProgramStart(numTargets, players.Length);
            meltatro.PostEvent(ProgramPackage, "ProgramStart");
            meltatro.BeginEvent(ProgramPackage, "BackgroundSound", true);
            int now = meltatro.CurrentMilliseconds;
            endTime = now + ProgramTime * 1000;
            for (int p = 0; p < players.Length; p++)
                players[p] = new Player();
            // Ticks reach TimerEvent on this thread, so none arrives before Start returns.
            timer = meltatro.CreateTimer(50);
            meltatro.StartTimer(timer);
            for (int p = 0; p < players.Length; p++)
                Update(p, now);
        }

        public void ButtonPressed(int x, int y)
        {
            int p = x / (meltatro.Width / players.Length);
            // With an odd width in two-player mode the last column belongs to no player.
            if (p >= players.Length)
                return;
            int now = meltatro.CurrentMilliseconds;
            Update(p, now);
            if (players[p].Done)
                return;
            Light l = players[p].Lit.Find(i => i.X == x && i.Y == y);
            if (l == null)
            {
                meltatro.ProgramMiss(p, x, y);
                meltatro.PostEvent(ProgramPackage, EventName("Miss", p));
                return;
            }
            TurnOff(p, l, now);
            meltatro.ProgramHit(p, x, y);
            meltatro.PostEvent(ProgramPackage, EventName("Hit", p));
            Update(p, now);
        }

        public void ButtonReleased(int x, int y)
        {
        }

        public void TimerEvent(Multimedia.Timer t)
        {
            int now = meltatro.CurrentMilliseconds;
            for (int p = 0; p < players.Length; p++)
                Update(p, now);
        }

        private string EventName(string name, int player)
        {
            return players.Length == 2 ? name + (player + 1) : name;
        }

        private bool TargetsLeft(Player s)
        {
            return ProgramMode == ProgramMode.ProgramTime || s.Shown < numTargets;
        }

        /// <summary>
        /// Times out the player's expired targets, shows the next target when it is due and ends
        /// the player when no targets are left or the play time is over.
        /// </summary>
        private void Update(int p, int now)
        {
            Player s = players[p];
            if (s.Done)
                return;
            foreach (Light l in s.Lit.ToArray())
            {
                if (now < l.Deadline)
                    continue;
                TurnOff(p, l, now);
                meltatro.ProgramMiss(p, l.X, l.Y);
                meltatro.PostEvent(ProgramPackage, EventName("Timeout", p));
                if (AbortAfterTimeout)
                {
                    Abort();
                    return;
                }
            }
            bool timeOver = ProgramMode == ProgramMode.ProgramTime && now >= endTime;
            if (!timeOver && TargetsLeft(s) && (s.Shown == 0 || (s.NextAt >= 0 && now >= s.NextAt)))
                ShowTarget(p, now);
            if (timeOver || (!TargetsLeft(s) && s.Lit.Count == 0))
                End(p);
        }

        private void ShowTarget(int p, int now)
        {
            Player s = players[p];
            int half = meltatro.Width / players.Length;
            Light l = new Light { Delay = SwitchDelay, Deadline = now + Timeout, Wait = true };
            string color;
            if (ProgramMode == ProgramMode.FixedTargets)
            {
                XTWPTarget t = Targets[s.Shown];
                l.X = t.Column + p * half;
                l.Y = t.Row;
                l.Wait = t.OnActivate == "Wait";
                if (t.Delay != 0)
                    l.Delay = t.Delay;
                if (t.Timeout != 0)
                    l.Deadline = now + t.Timeout;
                color = t.Color[p];
            }
            else
            {
                // Only one random target is lit at a time, so every cell of the area is unlit.
                l.X = p * half + rand.Next(half);
                l.Y = rand.Next(meltatro.Height);
                color = PlayerColors[p];
            }
            s.Shown++;
            s.Lit.Add(l);
            s.NextAt = l.Wait ? -1 : now + SwitchTime(l);
            meltatro.LightOn(l.X, l.Y, MeltaTroColors.FromColorString(color));
            meltatro.PostEvent(ProgramPackage, EventName("LightOn", p));
        }

        private int SwitchTime(Light l)
        {
            return l.Delay + rand.Next(RandomSwitchDelay + 1);
        }

        /// <summary>
        /// Switches a hit or timed-out target off; after a "Wait" target the next one is scheduled.
        /// </summary>
        private void TurnOff(int p, Light l, int now)
        {
            players[p].Lit.Remove(l);
            meltatro.LightOff(l.X, l.Y);
            if (l.Wait)
                players[p].NextAt = now + SwitchTime(l);
        }

        private void End(int p)
        {
            foreach (Light l in players[p].Lit)
                meltatro.LightOff(l.X, l.Y);
            players[p].Done = true;
            meltatro.PostEvent(ProgramPackage, EventName("ProgramEnd", p));
            if (Array.TrueForAll(players, s => s.Done))
            {
                meltatro.ProgramEnd(p);
                meltatro.StopTimer(timer);
                meltatro.EndEvent(ProgramPackage, "BackgroundSound");
            }
        }

        private void Abort()
        {
            foreach (Player s in players)
                s.Done = true;
            // ProgramAbort also stops the timer.
            meltatro.ProgramAbort();
            meltatro.PostEvent(ProgramPackage, "ProgramAbort");
            meltatro.EndEvent(ProgramPackage, "BackgroundSound");
        }
    }
}
