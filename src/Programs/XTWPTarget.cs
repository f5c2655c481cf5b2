using System.Windows.Media;

namespace belvezo.Programs
{
    /// <summary>
    /// One fixed target of an XTWP program. Delay and Timeout are in ms, 0 meaning the program's
    /// SwitchDelay and Timeout.
    /// </summary>
    public class XTWPTarget
    {
        public XTWPTarget(int position, int column, int row, string color1, string color2, string onActivate, int delay, int timeout)
        {
            Position = position;
            Column = column;
            Row = row;
            Color = new string[] { color1, color2 };
            OnActivate = onActivate;
            Delay = delay;
            Timeout = timeout;
        }

        public int Position { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }

        /// <summary>
        /// The colour per player, "random" or "#RRGGBB".
        /// </summary>
        public string[] Color { get; private set; }

        /// <summary>
        /// "Wait" waits for the hit or the timeout before the next target, "Next" shows the next
        /// one after the switch delay.
        /// </summary>
        public string OnActivate { get; set; }
        public int Delay { get; private set; }
        public int Timeout { get; private set; }

        /// <summary>
        /// Transparent stands for a random colour.
        /// </summary>
        public Color Player1Color { get { return ToColor(Color[0]); } }
        public Color Player2Color { get { return ToColor(Color[1]); } }

        private static Color ToColor(string color)
        {
            return color == MeltaTroColors.RandomColorString ? Colors.Transparent : MeltaTroColors.FromColorString(color);
        }
    }
}
