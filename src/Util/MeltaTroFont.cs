using System.Collections.Generic;
using System.Windows.Media;
using belvezo.Programs;

namespace belvezo.Util
{
    /// <summary>
    /// A 3x5 pixel font drawn on the wall, so a text fits a wall of 6 rows. Lower case letters are drawn as upper
    /// case; a character without a glyph leaves its place empty.
    /// </summary>
    public static class MeltaTroFont
    {
        private const int GlyphWidth = 3;
        private const int GlyphHeight = 5;

        // Each glyph lists its 5 rows from top to bottom, '#' a lit pixel.
        private static readonly Dictionary<char, string> Glyphs = new Dictionary<char, string>
        {
            { '0', "###|#.#|#.#|#.#|###" }, { '1', ".#.|##.|.#.|.#.|###" }, { '2', "###|..#|###|#..|###" },
            { '3', "###|..#|.##|..#|###" }, { '4', "#.#|#.#|###|..#|..#" }, { '5', "###|#..|###|..#|###" },
            { '6', "###|#..|###|#.#|###" }, { '7', "###|..#|.#.|.#.|.#." }, { '8', "###|#.#|###|#.#|###" },
            { '9', "###|#.#|###|..#|###" },
            { 'A', ".#.|#.#|###|#.#|#.#" }, { 'B', "##.|#.#|##.|#.#|##." }, { 'C', ".##|#..|#..|#..|.##" },
            { 'D', "##.|#.#|#.#|#.#|##." }, { 'E', "###|#..|##.|#..|###" }, { 'F', "###|#..|##.|#..|#.." },
            { 'G', ".##|#..|#.#|#.#|.##" }, { 'H', "#.#|#.#|###|#.#|#.#" }, { 'I', "###|.#.|.#.|.#.|###" },
            { 'J', "..#|..#|..#|#.#|.#." }, { 'K', "#.#|#.#|##.|#.#|#.#" }, { 'L', "#..|#..|#..|#..|###" },
            { 'M', "#.#|###|###|#.#|#.#" }, { 'N', "##.|#.#|#.#|#.#|#.#" }, { 'O', ".#.|#.#|#.#|#.#|.#." },
            { 'P', "##.|#.#|##.|#..|#.." }, { 'Q', ".#.|#.#|#.#|##.|.##" }, { 'R', "##.|#.#|##.|#.#|#.#" },
            { 'S', ".##|#..|.#.|..#|##." }, { 'T', "###|.#.|.#.|.#.|.#." }, { 'U', "#.#|#.#|#.#|#.#|###" },
            { 'V', "#.#|#.#|#.#|#.#|.#." }, { 'W', "#.#|#.#|###|###|#.#" }, { 'X', "#.#|#.#|.#.|#.#|#.#" },
            { 'Y', "#.#|#.#|.#.|.#.|.#." }, { 'Z', "###|..#|.#.|#..|###" },
            { '.', "...|...|...|...|.#." }, { ',', "...|...|...|.#.|#.." }, { ':', "...|.#.|...|.#.|..." },
            { '-', "...|...|###|...|..." }, { '+', "...|.#.|###|.#.|..." }, { '!', ".#.|.#.|.#.|...|.#." },
            { '?', "##.|..#|.#.|...|.#." }, { '/', "..#|..#|.#.|#..|#.." }, { '=', "...|###|...|###|..." },
            { '(', ".#.|#..|#..|#..|.#." }, { ')', ".#.|..#|..#|..#|.#." }, { '%', "#.#|..#|.#.|#..|#.#" },
            { '\'', ".#.|.#.|...|...|..." }, { '"', "#.#|#.#|...|...|..." }, { '_', "...|...|...|...|###" },
            { '*', "#.#|.#.|#.#|...|..." }, { '<', "..#|.#.|#..|.#.|..#" }, { '>', "#..|.#.|..#|.#.|#.." },
        };

        /// <summary>
        /// (column, row) is the top-left cell of the glyph; every font pixel is a fontSize x fontSize block.
        /// </summary>
        public static void PrintChar(MeltaTroInterface intf, char ch, int column, int row, int fontSize, Color color)
        {
            if (fontSize < 1)
                fontSize = 1;
            if (!Glyphs.TryGetValue(char.ToUpperInvariant(ch), out string glyph))
                return;

            string[] lines = glyph.Split('|');
            for (int y = 0; y < GlyphHeight; y++)
                for (int x = 0; x < GlyphWidth; x++)
                    if (lines[y][x] == '#')
                        for (int dy = 0; dy < fontSize; dy++)
                            for (int dx = 0; dx < fontSize; dx++)
                                intf.LightOn(column + x * fontSize + dx, row + y * fontSize + dy, color);
        }

        /// <summary>
        /// Prints the glyphs side by side with letterSpacing empty columns between them.
        /// </summary>
        public static void PrintString(MeltaTroInterface intf, string text, int column, int row, int fontSize, int letterSpacing, Color color)
        {
            if (fontSize < 1)
                fontSize = 1;
            foreach (char ch in text)
            {
                PrintChar(intf, ch, column, row, fontSize, color);
                column += GlyphWidth * fontSize + letterSpacing;
            }
        }
    }
}
