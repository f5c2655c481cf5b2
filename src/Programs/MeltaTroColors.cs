/*
 * Converts between text, packed integers and WPF Color values for a fixed palette of eight fully
 * saturated colors. FromColorString accepts a palette name, the keyword for a random color, or a
 * #rgb or #rrggbb hex string, and returns red for anything else. ToColorString writes the #RRGGBB
 * form, which the six-digit branch of FromColorString reads back. One shared Random serves every
 * random color request.
 */
using System;
using System.Windows.Media;

namespace belvezo.Programs
{
    public class MeltaTroColors
    {
        public static readonly Color Black = Color.FromRgb(0, 0, 0);
        public static readonly Color Red = Color.FromRgb(255, 0, 0);
        public static readonly Color Green = Color.FromRgb(0, 255, 0);
        public static readonly Color Yellow = Color.FromRgb(255, 255, 0);
        public static readonly Color Blue = Color.FromRgb(0, 0, 255);
        public static readonly Color Magenta = Color.FromRgb(255, 0, 255);
        public static readonly Color Cyan = Color.FromRgb(0, 255, 255);
        public static readonly Color White = Color.FromRgb(255, 255, 255);

        /// <summary>
        /// Reads the lowest byte as red, the next byte as green and the third as blue, and ignores
        /// the top byte. For example, 0x0000FF gives pure red and 0xFF0000 gives pure blue, so the
        /// packed order is the reverse of a #RRGGBB string.
        /// </summary>
        public static Color From24BitValue(int col)
        {
            return Color.FromRgb((byte)(col & 255), (byte)((col >> 8) & 255), (byte)((col >> 16) & 255));
        }

        /// <summary>
        /// FromColorString lower-cases its input before matching this keyword, so "Random" and
        /// "RANDOM" also match.
        /// </summary>
        public const string RandomColorString = "random";

        /// <summary>
        /// Static, so successive random colors come from one sequence instead of a fresh generator
        /// per call.
        /// </summary>
        static Random rand = new Random();

        /// <summary>
        /// Liefert eine Instanz der Klasse <see cref="Color" /> zurück, die dem entsprechenden Wert bzw. Bezeichner im String entspricht.
        /// Gültige Bezeichner sind: 
        /// "black", "red", "green", "yellow", "blue", "magenta", "cyan", "white", "random" (Zufallsfarbe).
        /// Als Werte sind gültig: "#ff0000", "#00ff00", "#0000ff", "#ff00ff", "#ffff00", "#00ffff" und alle anderen gültigen X11-Werte (wie z.B. "#f11").
        /// </summary>
        public static Color FromColorString(string colstr)
        {
            // Only the name lookup is case-insensitive. colstr must not be null, because ToLower
            // is called on it directly.
            switch (colstr.ToLower())
            {
                case "black":
                    return MeltaTroColors.Black;
                case "red":
                    return MeltaTroColors.Red;
                case "green":
                    return MeltaTroColors.Green;
                case "yellow":
                    return MeltaTroColors.Yellow;
                case "blue":
                    return MeltaTroColors.Blue;
                case "magenta":
                    return MeltaTroColors.Magenta;
                case "cyan":
                    return MeltaTroColors.Cyan;
                case "white":
                    return MeltaTroColors.White;
                case RandomColorString:
                    // Builds one dark value (0 to 40), one bright value (128 to 255) and one free
                    // value (0 to 255), then picks one of six channel orders, so every result has
                    // one strong and one weak channel. For example, r=20, g=200, b=90 with sw=3
                    // gives RGB(200, 90, 20).
                    byte r = (byte)rand.Next(41);
                    byte g = (byte)(128 + rand.Next(128));
                    byte b = (byte)rand.Next(256);
                    int sw = rand.Next(6);

                    switch (sw)
                    {
                        case 0:
                            return Color.FromRgb(r, g, b);
                        case 1:
                            return Color.FromRgb(r, b, g);
                        case 2:
                            return Color.FromRgb(g, r, b);
                        case 3:
                            return Color.FromRgb(g, b, r);
                        case 4:
                            return Color.FromRgb(b, r, g);
                        case 5:
                            return Color.FromRgb(b, g, r);
                        default:
                            return Color.FromRgb(r, g, b);
                    }
            }

            // zb. "#fff" oder "#00ff00"
            if (colstr.StartsWith("#"))
            {
                string str = colstr.Substring(1);
                if (str.Length == 3)
                {
                    // Each single hex digit is widened by multiplying it by 17, which repeats the
                    // digit: "f" is 15*17 = 255 and "8" is 8*17 = 136, so "#f80" becomes RGB(255,
                    // 136, 0). A non-hex digit makes byte.Parse throw FormatException instead of
                    // falling back to red.
                    byte r = (byte)(byte.Parse(str[0].ToString(), System.Globalization.NumberStyles.HexNumber) * 17);
                    byte g = (byte)(byte.Parse(str[1].ToString(), System.Globalization.NumberStyles.HexNumber) * 17);
                    byte b = (byte)(byte.Parse(str[2].ToString(), System.Globalization.NumberStyles.HexNumber) * 17);
                    return Color.FromRgb(r, g, b);
                }
                else
                    if (str.Length == 6)
                {
                    // Two hex digits per channel in R, G, B order. Hex parsing accepts either
                    // letter case, so "#00FF00" and "#00ff00" give the same color.
                    byte r = byte.Parse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    byte g = byte.Parse(str.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    byte b = byte.Parse(str.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    return Color.FromRgb(r, g, b);
                }
                else
                    return MeltaTroColors.Red;
            }

            // andernfalls wird einfach die Standardfarbe "Rot" zurückgeliefert
            return MeltaTroColors.Red;
        }

        public static string ToColorString(Color c)
        {
            // Writes upper-case two-digit hex for R, G and B and drops alpha. For example,
            // RGB(255, 136, 0) gives "#FF8800".
            return string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }
    }
}
